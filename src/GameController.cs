/*
 * Runs one mission scene. Start reads the level settings held in GameMaster.CurrLevelInfo, trims
 * every BezierPath to that level's index window and may spawn one boss. On levels without a boss,
 * Update spawns zombie groups from attack points that the player walks close to. UI buttons switch
 * between walking and a fixed firing stance through Fire and Go, which save and restore the camera
 * and player poses between them. The mission ends in ShowGameOver or ShowMissionClear, which
 * freeze time and score the run; LevelInfo parses a per-level text resource into the settings used
 * here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameController : MonoBehaviour {
    /// <summary>
    /// 0 while walking and 1 in the firing stance; Fire acts only on 0 and Go only on 1, so
    /// repeated presses of either button do nothing.
    /// </summary>
    private int FireStatus;
    public PlayerController playerScript;
    public Transform CameraPos;
    public Transform Player;
    /// <summary>
    /// Camera local pose and player world pose, captured by Fire and put back by Go.
    /// </summary>
    private Vector3 PrevCamPos;
    private Quaternion PrevRotate;
    private Vector3 PrePlayerPos;
    private Quaternion PrePlayerRotate;
    public Transform PlayerPosOnFire;
    public Transform CameraContainer;
    public GameObject TargetCross;
    public Transform[] ListZombiePrefab;
    public Transform[] ListZombiePrefabFar;
    public BezierPath[] ListZombiePath;
    /// <summary>
    /// One trimmed copy of each BezierPath's points, indexed like ListZombiePath; each spawn takes
    /// a clone, so every follower gets its own array.
    /// </summary>
    private Vector3[][] ListPathArray;
    /// <summary>
    /// Zombies spawned at attack points; Fire scans this list and RemoveEnemyDie takes dead ones
    /// out. Destroyed entries compare equal to null in Unity, which is why Fire checks for null.
    /// </summary>
    private List<Transform> ListZombieInMap;
    private List<Transform> ListZombieInMapFar;
    private int MaxZombieNumberNear = 15;
    private int MaxZombieNumberFar = 30;
    /// <summary>
    /// Seconds until Update next checks the attack points; it starts at zero, so the first check
    /// runs on the first frame.
    /// </summary>
    private float TimeToChange;
    private bool AddFinish;
    public Text BulletNumber;
    public Transform ZombieAttackPoint;
    public Transform[] ListZombieAttackPoint;
    public GameObject PanelGameSetting;
    public GameObject PanelGameOver;
    public GameObject PanelMissionClear;
    public GameObject PanelPauseGame;
    public Image UserHPBar;
    public GameObject BtnGrenade;
    public Text TxtGrenadeNumber;
    private int ItemGrenadeNumber;
    private float startTime,endTime;
    public GameObject scoreStar2,scoreStar3;
    public RuntimeAnimatorController[] ListEnemyController;
    public GameObject BtnRun, BtnFire, TxtBulletNumber;
    public Transform[] ListBossPrefab;
    public Transform LighterMain;
    public AudioClip BackgroundSound;


    void Start () {
        // Turns the main light about the vertical axis to the level's LighterRota and keeps its
        // other two angles.
        this.LighterMain.rotation = Quaternion.Euler(this.LighterMain.eulerAngles.x, GameMaster.CurrLevelInfo.LighterRota, this.LighterMain.eulerAngles.z);
        this.ItemGrenadeNumber = GameMaster.CurrLevelInfo.GrenadeNum;
        this.UpdateHPBar(1.0f);
        this.UpdateNumberItemGrenade();
        // Requests an interstitial now so that it can be loaded by the time the mission ends and
        // asks to show it.
        GameMaster.preloadInterstitial();
        // Start of the clock that ShowMissionClear compares with TargetTime.
        this.startTime = Time.time;

        ListZombieInMap = new List<Transform>();
        ListZombieInMapFar = new List<Transform>();
        ListPathArray = new Vector3[this.ListZombiePath.Length][];
        for (int i = 0; i < this.ListZombiePath.Length; i++) {
            Vector3[] tmp = this.ListZombiePath[i].GetPathArray();
            // Each path keeps only the points from StartIndexPath up to, but not including,
            // EndIndexPath, so every path needs at least EndIndexPath points; the defaults 0 and
            // 100 keep points 0 to 99, which is 100 points.
            Vector3[] arrPath = new Vector3[GameMaster.CurrLevelInfo.EndIndexPath - GameMaster.CurrLevelInfo.StartIndexPath];
            int k = 0;
            for (int j = GameMaster.CurrLevelInfo.StartIndexPath; j < GameMaster.CurrLevelInfo.EndIndexPath; j++) {
                arrPath[k] = tmp[j];
                k++;
            }
            ListPathArray[i] = arrPath;
        }
        // Fills ListZombieAttackPoint, which AddZombieAtAttackPoint walks each time Update calls
        // it.
        this.GetListZombieAttackPoint();
        if (GameMaster.CurrLevelInfo.HaveBoss == 1) {
            // Random.Range with int arguments excludes its maximum, so the boss follows path 3 or
            // path 4 and starts at that path's first point; at least five paths must exist.
            Vector3[] arrPathClone = (Vector3[])ListPathArray[Random.Range(3, 5)].Clone();
            int bossIndex = Random.Range(0, ListBossPrefab.Length);
            Transform newZombie = Instantiate(ListBossPrefab[bossIndex], arrPathClone[0], Quaternion.identity);
            newZombie.GetComponent<BossController>().gameControllerScript = this;
            newZombie.GetComponent<BossController>().PlayerRef = this.Player;
            Debug.Log(this.Player);
            // Hooks the boss's follower to the player's path follower, the same way each spawned
            // zombie is hooked.
            newZombie.GetComponent<SteerPathFollowCompac>().SetPathFollowPlayerScript(this.Player.GetComponent<SteerPathFollowSmart>());
            newZombie.GetComponent<SteerPathFollowCompac>().Path = arrPathClone;
        }
        GameMaster.LoadSoundBackground(this.BackgroundSound);
    }

    void Update () {
        // The timer resets to half a second only on levels without a boss. On boss levels it stays
        // at or below zero, and no groups are ever added from attack points.
        TimeToChange = TimeToChange - Time.deltaTime;
        if (TimeToChange <= 0) {
            if (GameMaster.CurrLevelInfo.HaveBoss == 0) {
                this.TimeToChange = 0.5f;
                this.AddZombieAtAttackPoint();
            }
        }
    }

    public void Fire() {
        // Only from the walking state; this is where the firing stance starts.
        if (this.FireStatus == 0) {
            this.FireStatus = 1;
            this.BtnFire.SetActive(false);
            this.BtnRun.SetActive(true);
            TxtBulletNumber.SetActive(true);
            TargetCross.gameObject.SetActive(true);

            //find nearest zombie
            float maxTime = 0;
            // Keeps the zombie whose follower reports the largest GetTime. A value of zero or less
            // never beats the starting maxTime of 0, so if no zombie reports more than zero the
            // result stays null.
            Transform nearestZombie = null;
            foreach (Transform tmp in ListZombieInMap) {
                if (tmp != null) {
                    if (maxTime < tmp.GetComponent<SteerPathFollowCompac>().GetTime()) {
                        nearestZombie = tmp;
                        maxTime = tmp.GetComponent<SteerPathFollowCompac>().GetTime();
                    }
                }
            }
            // Aim point 30 units ahead of the walking camera, taken before the camera moves so
            // that the stance faces where the player was looking.
            Vector3 faceTo = CameraPos.position + CameraPos.forward * 30;

            // Saved in local space because Go puts the camera back under CameraContainer before it
            // applies these values.
            this.PrevCamPos = this.CameraPos.localPosition;
            this.PrevRotate = this.CameraPos.localRotation;

            this.PrePlayerPos = this.Player.position;
            this.PrePlayerRotate = this.Player.rotation;

            // The camera is placed 1.7 units above where the player stood. The player is then
            // snapped onto the PlayerPosOnFire anchor, so the order of these lines matters.
            this.CameraPos.parent = null;
            this.CameraPos.position = this.Player.position + Vector3.up * 1.7f;
            this.Player.parent = PlayerPosOnFire;
            this.Player.localPosition = Vector3.zero;
            this.CameraPos.LookAt(faceTo);
            // The player faces the same way as the camera, so the stance starts aligned with the
            // aim.
            this.Player.forward = this.CameraPos.forward;

            this.playerScript.ChangeToFire();

            this.BtnGrenade.SetActive(true);
        }
    }

    public void Go() {
        // Leaves the stance only while the player script reports FIRE or FIRE_KILL_MULTI; in any
        // other status the button does nothing.
        if (this.playerScript.GetStatus() == PlayerController.PLAYER_STATUS.FIRE || this.playerScript.GetStatus() == PlayerController.PLAYER_STATUS.FIRE_KILL_MULTI) {
            if (this.FireStatus == 1) {
                this.FireStatus = 0;
                this.BtnFire.SetActive(true);
                this.BtnRun.SetActive(false);
                TxtBulletNumber.SetActive(false);
                TargetCross.gameObject.SetActive(false);
                this.playerScript.ChangeToGo();
                // Unparents the player from the anchor and restores the world pose that Fire
                // saved. The camera is re-parented before its local pose is applied, because Fire
                // saved that pose in local space.
                this.Player.parent = null;
                this.Player.position = this.PrePlayerPos;
                this.Player.rotation = this.PrePlayerRotate;

                this.CameraPos.parent = this.CameraContainer;
                this.CameraPos.localPosition = this.PrevCamPos;
                this.CameraPos.localRotation = this.PrevRotate;

                this.BtnGrenade.SetActive(false);
            }
        }
    }

    public void RemoveEnemyDie(Transform enemy) {
        // Called when an enemy dies; List.Remove simply returns false for a transform that is not
        // in the list.
        this.ListZombieInMap.Remove(enemy);
    }

    public void UpdateBulletNumber(int numb) {
        this.BulletNumber.text = numb.ToString();
    }

    //zombie group added use this point as spawning point
    //maximum added zombie group is same as this array's length
    private void GetListZombieAttackPoint() {
        // Copies the direct children of ZombieAttackPoint in hierarchy order. Each child is one
        // group, and that group's own children are its spawn spots.
        this.ListZombieAttackPoint = new Transform[this.ZombieAttackPoint.childCount];
        int i = 0;
        foreach (Transform t in this.ZombieAttackPoint) {
            this.ListZombieAttackPoint[i] = t;
            i++;
        }
    }

    public void AddZombieAtAttackPoint() {
        foreach (Transform tmpGroup in this.ListZombieAttackPoint) {
            // A group triggers once, when the player is within 1.5 units. Renaming it to "added"
            // is the only record that it triggered, so a group already named "added" in the scene
            // never spawns.
            if (tmpGroup.name != "added" && Vector3.Distance(tmpGroup.position, this.Player.position) < 1.5f) {
                StartCoroutine(IEAddZombieToMap(tmpGroup));
                 tmpGroup.name = "added";
            }
        }
    }

    IEnumerator IEAddZombieToMap(Transform tmpGroup) {
        // Starts at a random prefab and then cycles through the list, one prefab per spawn spot,
        // wrapping to 0. For example, with 3 prefabs and a start of 2, the spots get 2, 0, 1, 2
        // and so on.
        int zomIndex = Random.Range(0, ListZombiePrefab.Length);
        foreach (Transform tmp in tmpGroup) {
            // Moves each spawn by up to 0.4 units on the ground plane.
            Vector2 randPos = Random.insideUnitCircle * 0.4f;
            Transform zombie = Instantiate(ListZombiePrefab[zomIndex], tmp.position + new Vector3(randPos.x, 0,randPos.y), tmp.rotation);
            // Every spawned zombie gets the first entry of ListEnemyController.
            zombie.GetComponent<EnemyController>().SetRandomController(this.ListEnemyController[0]);
            zombie.GetComponent<EnemyController>().gameControllerScript = this;
            zombie.GetComponent<EnemyController>().PlayerRef = this.Player;
            // Picks one of paths 0 to 6, because the int maximum is exclusive, so at least seven
            // paths are required.
            Vector3[] pathArray = (Vector3[])ListPathArray[Random.Range(0, 7)].Clone();
            float maxDis = float.MaxValue;
            int lastIndex = 0;
            // Finds the path point nearest the spawn spot; maxDis holds the smallest distance
            // found so far.
            for (int i = 0; i < pathArray.Length; i++) {
                if (maxDis > Vector3.Distance(tmp.position, pathArray[i])) {
                    lastIndex = i;
                    maxDis = Vector3.Distance(tmp.position, pathArray[i]);
                }
            }
            // When the nearest point is the first one, the follower is given index 1 instead, so
            // the index passed is at least 1 and the path needs at least two points.
            if (lastIndex == 0) {
                lastIndex++;
            }
            zombie.GetComponent<SteerPathFollowCompac>().SetPathFollowPlayerScript(this.Player.GetComponent<SteerPathFollowSmart>());
            zombie.GetComponent<SteerPathFollowCompac>().SetPathAndPos(pathArray, lastIndex, tmp.position, tmp.forward);
            zombie.GetComponent<EnemyController>().IsAddedZombie = true;
            zombie.forward = tmp.forward;
            this.ListZombieInMap.Add(zombie);
            zomIndex++;
            if (zomIndex >= this.ListZombiePrefab.Length) {
                zomIndex = 0;
            }
            // Half a second between the zombies of a group, in scaled time, so spawning halts
            // while timeScale is 0.
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void ExitGame() {
        GameMaster.PlaySoundFX("ButtonClick");
        // timeScale is global and survives scene loads, so it is reset to 1 here after the pause
        // or end panels set it to 0.
        Time.timeScale = 1;
        SceneManager.LoadScene(0);
    }
    public void PlayNextMission() {
        GameMaster.PlaySoundFX("ButtonClick");
        Time.timeScale = 1;
        // Moves on only when the player has already unlocked a later level; otherwise it returns
        // to scene 0. CurrLevelInfo is rebuilt before loading, so the next GameController.Start
        // reads the new level.
        if (GameMaster.MissionLevel < GameMaster.UserLevel) {
            GameMaster.MissionLevel++;
            GameMaster.CurrLevelInfo = new LevelInfo(GameMaster.MissionLevel);
            SceneManager.LoadScene(1);
        } else {
            SceneManager.LoadScene(0);
        }
    }

    public void ReplayGame() {
        GameMaster.PlaySoundFX("ButtonClick");
        Time.timeScale = 1;
        // Reloads scene 1 with CurrLevelInfo unchanged, so the same level settings are used again.
        SceneManager.LoadScene(1);
    }

    public void ShowPauseGame() {
        GameMaster.PlaySoundFX("ButtonClick");
        GameMaster.PauseBackgroundSound();
        // A timeScale of 0 freezes the Update countdown and the WaitForSeconds spawns;
        // HidePauseGame sets it back to 1.
        Time.timeScale = 0;
        PanelPauseGame.SetActive(true);
    }
    public void HidePauseGame() {
        GameMaster.PlaySoundFX("ButtonClick");
        Time.timeScale = 1;
        PanelPauseGame.SetActive(false);
        GameMaster.UnpauseBackgroundSound();
    }
    public void ShowGameSeting() {
        GameMaster.PlaySoundFX("ButtonClick");
        // Swaps the pause panel for the settings panel while time stays frozen; HideGameSeting
        // swaps them back.
        PanelPauseGame.SetActive(false);
        PanelGameSetting.SetActive(true);
    }
    public void HideGameSeting() {
        GameMaster.PlaySoundFX("ButtonClick");
        PanelGameSetting.SetActive(false);
        PanelPauseGame.SetActive(true);
    }

    public void ShowGameOver() {
        Time.timeScale = 0;
        // Stops every active AudioSource that is found, including sounds outside this scene's own
        // objects, before the ad and the panel appear.
        AudioSource[] sources = FindObjectsOfType<AudioSource>();
        foreach(AudioSource source in sources){
             source.Stop();
        }
        GameMaster.StopBackgroundSound();
        GameMaster.ShowFullBanner();
        PanelGameOver.SetActive(true);
    }

    public void ShowMissionClear() {
        this.endTime = Time.time;
        // Elapsed time in whole seconds. Time.time is scaled, so time spent paused is not counted.
        // It is read before timeScale is zeroed.
        int t = Mathf.RoundToInt(this.endTime - this.startTime);
        Time.timeScale = 0;
        AudioSource[] sources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource source in sources) {
            source.Stop();
        }
        GameMaster.StopBackgroundSound();
        GameMaster.ShowFullBanner();
        // One star for clearing, one for finishing within TargetTime seconds and one for ending
        // with Hp at or above TargetHp. For example, 200 s with Hp 60 against 180 and 50 gives 2
        // stars.
        int starNumber = 1;
        if (t <= GameMaster.CurrLevelInfo.TargetTime) {
            starNumber++;
        }
        if (this.playerScript.Hp >= GameMaster.CurrLevelInfo.TargetHp) {
            starNumber++;
        }
        // With one star, neither star object is touched, so both keep their state from the scene.
        if (starNumber == 1) {
            //SCORE STAR 1
        } else if (starNumber == 2) {
            //SCORE STAR 2
            this.scoreStar2.SetActive(true);
            this.scoreStar3.SetActive(false);
        } else if(starNumber >= 3) {
            //SCORE STAR 3
            this.scoreStar2.SetActive(true);
            this.scoreStar3.SetActive(true);
        }
        // Clearing the newest level unlocks NextLevel and stores the stars. A replayed level, or
        // the last one (NextLevel 0), only stores a higher star count than the one already
        // saved. The key is zero-padded, for example level 7 gives "level_cleared_007".
        if (GameMaster.MissionLevel >= GameMaster.UserLevel && GameMaster.CurrLevelInfo.NextLevel > 0) {
            GameMaster.UserLevel = GameMaster.CurrLevelInfo.NextLevel;
            EncryptedPlayerPrefs.SetInt("level_cleared_" + string.Format("{0:000}", GameMaster.MissionLevel), starNumber);
        } else {
            int old_starNumber = EncryptedPlayerPrefs.GetInt("level_cleared_" + string.Format("{0:000}", GameMaster.MissionLevel), 0);
            if (old_starNumber < starNumber) {
                EncryptedPlayerPrefs.SetInt("level_cleared_" + string.Format("{0:000}", GameMaster.MissionLevel), starNumber);
            }
        }
        PanelMissionClear.SetActive(true);
    }

    //UPDATE HP BAR
    public void UpdateHPBar(float amount) {
        // Image fill expects a 0 to 1 fraction, so callers must scale HP themselves; Start passes
        // 1 for a full bar.
        this.UserHPBar.fillAmount = amount;
    }

    public void OnClickUseGrenade() {
        // Grenades work only in FIRE status, not in FIRE_KILL_MULTI; the click sound plays even
        // when no grenades are left.
        if (this.playerScript.GetStatus() == PlayerController.PLAYER_STATUS.FIRE) {
            GameMaster.PlaySoundFX("ButtonClick");
            if (this.ItemGrenadeNumber <= 0) {
                return;
            }
            // The ray hits only layers 9, 10 and 11; the mask is 512 + 1024 + 2048 = 3584.
            int layerMask = 1 << 9 | 1 << 10 | 1 << 11;
            // Casts from the centre of the viewport for up to 20 units; on a miss, the target is
            // the point 20 units along the ray.
            Ray camRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            Vector3 targetPos;
            RaycastHit hitInfo;
            if (Physics.Raycast(camRay, out hitInfo, 20, layerMask)) {
                targetPos = hitInfo.point;
            } else {
                targetPos = camRay.GetPoint(20);
            }
            this.ItemGrenadeNumber--;
            if (this.ItemGrenadeNumber < 0) {
                this.ItemGrenadeNumber = 0;
            }
            this.UpdateNumberItemGrenade();
            this.playerScript.ThrowGrenade(targetPos);
        }
    }

    private void UpdateNumberItemGrenade() {
        this.TxtGrenadeNumber.text = this.ItemGrenadeNumber.ToString();
    }

    class sort : IComparer<Transform> {
        /// <summary>
        /// Orders transforms by their follower's GetTime, largest first, because B is compared to
        /// A.
        /// </summary>
        int IComparer<Transform>.Compare(Transform _A,Transform _B) {
            int timeB = _B.GetComponent<SteerPathFollowCompac>().GetTime();
            int timeA = _A.GetComponent<SteerPathFollowCompac>().GetTime();
            return timeB.CompareTo(timeA);
        }
    }
}

/// <summary>
/// Level settings: defaults first, then overridden by values from a text resource.
/// </summary>
public struct LevelInfo {
    public int Level;
    public string MapId;
    public int UserHP;
    public float EnemySpeedMax;
    public int EnemyExcepNum;
    public int GrenadeNum;
    public int TargetTime;
    public int TargetHp;
    public int NextLevel;
    public int StartIndexPath;
    public int EndIndexPath;
    public int HaveBoss;
    public float LighterRota;
    /// <summary>
    /// Any key that the file omits keeps its default. The resource Data/Level/level_NNN (level 7
    /// gives level_007) is read line by line as key=value pairs, and unknown keys are ignored. A
    /// line without '=' fails only when its trimmed text matches a known key, since arr[1] is then
    /// out of range. MapId keeps any spaces after the '='.
    /// </summary>
    public LevelInfo(int level) {
        Level = level;
        MapId = string.Empty;
        UserHP = 100;
        EnemySpeedMax = 3.5f;
        EnemyExcepNum = 5;
        GrenadeNum = 3;
        TargetTime = 180;
        TargetHp = 50;
        NextLevel = 1;
        StartIndexPath = 0;
        EndIndexPath = 100;
        HaveBoss = 0;
        LighterRota = 297.2f;
        // If the resource is missing, textAsset is null and reading .text throws, so no LevelInfo
        // is built.
        TextAsset textAsset = (TextAsset) Resources.Load("Data/Level/level_" + string.Format("{0:000}", level));
        System.IO.StringReader reader = new System.IO.StringReader(textAsset.text);
        string line;
        while ((line = reader.ReadLine()) != null) {
            string[] arr = line.Split('=');
            arr[0] = arr[0].Trim();
            if (arr[0].Equals("map_id")) {
                this.MapId = arr[1];
            } else if (arr[0].Equals("user_hp")) {
                this.UserHP = int.Parse(arr[1]);
            } else if (arr[0].Equals("enemy_speed_max")) {
                // Parsed with the invariant culture, so "3.5" reads the same on devices that use
                // comma decimals; the int fields use int.Parse with the current culture.
                this.EnemySpeedMax = float.Parse(arr[1], System.Globalization.CultureInfo.InvariantCulture);
            } else if (arr[0].Equals("enemy_excep_num")) {
                this.EnemyExcepNum = int.Parse(arr[1]);
            } else if (arr[0].Equals("grenade_num")) {
                this.GrenadeNum = int.Parse(arr[1]);
            } else if (arr[0].Equals("target_time")) {
                this.TargetTime = int.Parse(arr[1]);
            } else if (arr[0].Equals("target_hp")) {
                this.TargetHp = int.Parse(arr[1]);
            } else if (arr[0].Equals("next_level")) {
                this.NextLevel = int.Parse(arr[1]);
            } else if (arr[0].Equals("start_index_path")) {
                this.StartIndexPath = int.Parse(arr[1]);
            } else if (arr[0].Equals("end_index_path")) {
                this.EndIndexPath = int.Parse(arr[1]);
            } else if (arr[0].Equals("have_boss")) {
                this.HaveBoss = int.Parse(arr[1]);
            } else if (arr[0].Equals("lighter_rota")) {
                this.LighterRota = float.Parse(arr[1], System.Globalization.CultureInfo.InvariantCulture);
            }
		}
		reader.Close();
            
    }
}
