using UnityEngine;

public class EnemyController : MonoBehaviour {
    public float Hp = 100;
    public int AttackDamage = 5;
    public float AttackDistance = 2.0f;
    public float AttackRate = 1.5f;
    public float BodyTime = 3.0f;
    public GameController gameControllerScript;
    public Transform PlayerRef;
    public bool IsAddedZombie;
    private float nextAttackTime;

    void Update () {
        if (this.Hp <= 0 || Time.time < this.nextAttackTime) {
            return;
        }
        if (Vector3.Distance(this.transform.position, this.PlayerRef.position) < this.AttackDistance) {
            this.nextAttackTime = Time.time + this.AttackRate;
            this.PlayerRef.GetComponent<PlayerController>().TakeDamage(this.AttackDamage);
        }
    }

    public void SetRandomController(RuntimeAnimatorController controller) {
        GetComponent<Animator>().runtimeAnimatorController = controller;
    }

    public void TakeDamage(float damage) {
        if (this.Hp <= 0) {
            return;
        }
        this.Hp -= damage;
        if (this.Hp <= 0) {
            this.Die();
        }
    }

    public void DieExplosion(Vector3 pos) {
        this.TakeDamage(this.Hp);
    }

    protected virtual void Die() {
        if (this.IsAddedZombie) {
            this.gameControllerScript.RemoveEnemyDie(this.transform);
        }
        // The body stops, lets shots through and goes after a while.
        GetComponent<SteerPathFollowCompac>().enabled = false;
        foreach (Collider col in GetComponentsInChildren<Collider>()) {
            col.enabled = false;
        }
        Destroy(this.gameObject, this.BodyTime);
    }
}
