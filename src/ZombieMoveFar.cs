using UnityEngine;

public class ZombieMoveFar : MonoBehaviour
{
    public BezierPath[] ListPath;

    private BezierPath path;
    public bool byDist;
    public float speed = 1;
    private float t;

    private void Start()
    {
        // Random.Range with ints excludes the upper bound, so each valid ListPath index can be
        // picked.
        path = ListPath[Random.Range(0, ListPath.Length)];
        // A random start in [-50, -5] offsets instances spawned together along their path.
        t = Random.Range(-50f, -5f);
    }

    private void Update()
    {
        // t advances by speed units per second.
        t += speed * Time.deltaTime;
        if (!byDist)
        {
            transform.position = path.GetPositionByT(t);
        }
        else
        {
            transform.position = path.GetPositionByDistance(t);
            Vector3 v1 = path.GetPositionByDistance(t + 0.01f);
            Vector3 v2 = path.GetPositionByDistance(t - 0.01f);
            // Sampling 0.01 on each side of t and dropping y gives a horizontal heading.
            Vector3 hor = new Vector3(v1.x, 0, v1.z) - new Vector3(v2.x, 0, v2.z);
            // A zero difference keeps the previous facing.
            if (hor != Vector3.zero)
            {
                transform.forward = hor.normalized;
            }
        }
    }
}
