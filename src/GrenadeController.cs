/*
 * Times and triggers a thrown grenade's blast. Start arms it after one second and schedules a
 * blast at five seconds. Touching an Enemy or Ground tag calls Explosion 0.2 s later, which does
 * nothing while unarmed or after the first blast; otherwise it makes every enemy with an
 * EnemyBounder collider on layer 11 within 3.5 units die.
 */
using UnityEngine;

public class GrenadeController : MonoBehaviour {
    private float timeDelay = 3.0f;
    private float RadiusDestroy = 3.5f;
    public Transform explosionExffectPrefab;
    private bool isExplosion;
    public GameObject Model;

    private AudioSource au;

    void Start () {
        this.au = GetComponent<AudioSource>();
        // True blocks Explosion. It is cleared at one second and set again on the first blast, so
        // each grenade explodes at most once.
        this.isExplosion = true;
        Invoke("EnableExplosion", 1.0f);
        Invoke("Explosion", 5.0f);
    }

	void Update () {
	}

    public void EnableExplosion() {
        this.isExplosion = false;
    }

    void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.tag == "Enemy" || collision.gameObject.tag == "Ground") {
            // If this delayed call lands before the one-second arming, it is dropped, and the
            // five-second call remains.
            Invoke("Explosion", 0.2f);
        }
    }

    public void Explosion() {
        if (this.isExplosion) {
            return;
        }
        this.isExplosion = true;
        this.au.Play();
        int layerMask = 1 << 11;
        Collider[] colliders = Physics.OverlapSphere(transform.position, RadiusDestroy, layerMask);
        foreach (Collider col in colliders) {
            if (col.gameObject.tag == "EnemyBounder" && col.gameObject.GetComponent<EnemyController>() != null) {
                col.gameObject.GetComponent<EnemyController>().DieExplosion(this.transform.position);
            }
        }
        Transform tmp = Instantiate(this.explosionExffectPrefab, this.transform.position, Quaternion.identity);
        Destroy(tmp.gameObject, 5f);
        // The model goes after 0.2 s and the grenade object after 3 s, which keeps its AudioSource
        // alive; the effect is removed after 5 s.
        Destroy(this.gameObject, 3f);
        Destroy(Model, 0.2f);
    }
}
