using UnityEngine;

public class BulletController : MonoBehaviour {
    public float Damage;
    public float LifeTime = 2.0f;

    void Start () {
        // A bullet that hits nothing goes after a while.
        Destroy(this.gameObject, this.LifeTime);
    }

    void OnCollisionEnter(Collision collision) {
        // The collider hit may sit on a child of the zombie or boss.
        EnemyController enemy = collision.gameObject.GetComponentInParent<EnemyController>();
        if (enemy != null) {
            enemy.TakeDamage(this.Damage);
        }
        Destroy(this.gameObject);
    }
}
