using UnityEngine;

public class SteerPathFollowCompac : MonoBehaviour {
    public Vector3[] Path;
    public float ReachDistance = 1.5f;
    private int index;
    private float speed;
    private SteerPathFollowSmart playerPathScript;

    void Start () {
        // Each zombie gets its own pace, up to the level's maximum.
        this.speed = Random.Range(0.5f, 1.0f) * GameMaster.CurrLevelInfo.EnemySpeedMax;
    }

    void Update () {
        if (this.index >= this.Path.Length || Vector3.Distance(this.transform.position, this.playerPathScript.transform.position) < this.ReachDistance) {
            return;
        }
        Vector3 toPoint = this.Path[this.index] - this.transform.position;
        float step = this.speed * Time.deltaTime;
        if (toPoint.magnitude <= step) {
            this.transform.position = this.Path[this.index];
            this.index++;
        } else {
            this.transform.forward = toPoint;
            this.transform.position += toPoint.normalized * step;
        }
    }

    public void SetPathFollowPlayerScript(SteerPathFollowSmart script) {
        this.playerPathScript = script;
    }

    public void SetPathAndPos(Vector3[] path, int index, Vector3 pos, Vector3 forward) {
        this.Path = path;
        this.index = index;
        this.transform.position = pos;
        this.transform.forward = forward;
    }

    // The path point reached; paths lead to the player, so the highest is the nearest.
    public int GetTime() {
        return this.index;
    }
}
