using UnityEngine;

public class BossController : EnemyController {
    // Boss levels spawn no groups, so the boss is all there is to kill.
    protected override void Die() {
        base.Die();
        this.gameControllerScript.ShowMissionClear();
    }
}
