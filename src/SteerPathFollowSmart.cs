using UnityEngine;

public class SteerPathFollowSmart : MonoBehaviour {
    public BezierPath Path;
    public float Speed = 3.0f;
    public GameController gameControllerScript;
    private float distance;
    private PlayerController player;

    void Start () {
        this.player = GetComponent<PlayerController>();
    }

    void Update () {
        if (this.player.GetStatus() != PlayerController.PLAYER_STATUS.RUN) {
            return;
        }
        this.distance += this.Speed * Time.deltaTime;
        Vector3 pos = this.Path.GetPositionByDistance(this.distance);
        if (pos != this.transform.position) {
            this.transform.forward = pos - this.transform.position;
        }
        this.transform.position = pos;
        if (pos == this.Path.GetPositionByT(1.0f)) {
            // Once only: Update still runs while the clear panel holds the time.
            this.enabled = false;
            this.gameControllerScript.ShowMissionClear();
        }
    }
}
