using UnityEngine;

public class PlayerController : MonoBehaviour {
    public enum PLAYER_STATUS {
        RUN,
        FIRE,
        FIRE_KILL_MULTI
    }

    public GameController gameControllerScript;
    public RifleController Rifle;
    public Transform GrenadePrefab;
    public float RifleDamage = 25.0f;
    public float FireRate = 0.15f;
    public float ReloadTime = 2.0f;
    public float GrenadeFlightTime = 1.1f;
    public float ThrowTime = 0.5f;
    public int MagazineSize = 30;
    public int Hp;
    private PLAYER_STATUS status = PLAYER_STATUS.RUN;
    private int bulletNumber;
    private float nextFireTime;

    void Start () {
        this.Hp = GameMaster.CurrLevelInfo.UserHP;
        this.Rifle.Damage = this.RifleDamage;
        this.bulletNumber = this.MagazineSize;
        this.gameControllerScript.UpdateBulletNumber(this.bulletNumber);
    }

    void Update () {
        if (this.status != PLAYER_STATUS.FIRE) {
            return;
        }
        // A drag turns the camera; the player stands under it and turns with it.
        float turn = GameMaster.GetSensitivityTouch() / 100.0f;
        Transform cam = this.gameControllerScript.CameraPos;
        Vector3 angles = cam.eulerAngles;
        cam.rotation = Quaternion.Euler(angles.x - Input.GetAxis("Mouse Y") * turn, angles.y + Input.GetAxis("Mouse X") * turn, 0);
        if (Input.GetMouseButton(0) && this.bulletNumber > 0 && Time.time >= this.nextFireTime) {
            this.nextFireTime = Time.time + this.FireRate;
            this.Rifle.Fire();
            this.bulletNumber--;
            this.gameControllerScript.UpdateBulletNumber(this.bulletNumber);
            if (this.bulletNumber == 0) {
                Invoke("Reload", this.ReloadTime);
            }
        }
    }

    public void Reload() {
        this.bulletNumber = this.MagazineSize;
        this.gameControllerScript.UpdateBulletNumber(this.bulletNumber);
    }

    public PLAYER_STATUS GetStatus() {
        return this.status;
    }

    public void ChangeToFire() {
        this.status = PLAYER_STATUS.FIRE;
    }

    public void ChangeToGo() {
        this.status = PLAYER_STATUS.RUN;
    }

    public void TakeDamage(int damage) {
        if (this.Hp <= 0) {
            return;
        }
        this.Hp -= damage;
        if (this.Hp < 0) {
            this.Hp = 0;
        }
        this.gameControllerScript.UpdateHPBar((float)this.Hp / GameMaster.CurrLevelInfo.UserHP);
        if (this.Hp == 0) {
            this.gameControllerScript.ShowGameOver();
        }
    }

    public void ThrowGrenade(Vector3 target) {
        this.status = PLAYER_STATUS.FIRE_KILL_MULTI;
        Vector3 from = this.Rifle.BulletPos.position;
        Transform grenade = Instantiate(this.GrenadePrefab, from, Quaternion.identity);
        // Thrown on an arc that comes down on the target after GrenadeFlightTime.
        float t = this.GrenadeFlightTime;
        grenade.GetComponent<Rigidbody>().velocity = (target - from) / t - Physics.gravity * (t / 2);
        Invoke("EndThrow", this.ThrowTime);
    }

    public void EndThrow() {
        if (this.status == PLAYER_STATUS.FIRE_KILL_MULTI) {
            this.status = PLAYER_STATUS.FIRE;
        }
    }
}
