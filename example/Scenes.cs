// The engine's part: builds the two scenes as their scene files would hold them (art and sound clips
// are blank placeholders), runs the frames, clicks the UI buttons and reads the screen.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes {
    // Registers the builders, loads the menu and runs its first frame.
    public static void Start() {
        Engine.Scenes = new Action[] { BuildMenu, BuildGame };
        SceneManager.LoadScene(0);
        Engine.Frame();
    }

    public static void Wait(float seconds) {
        for (int i = 0; i < Mathf.RoundToInt(seconds * 60); i++) {
            Engine.Frame();
        }
    }

    // Calls the public handler on the scene's script that has it, as a UI button would.
    public static void Click(string method, string arg = null) {
        foreach (MonoBehaviour script in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()) {
            MethodInfo handler = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (handler != null) {
                object[] args = handler.GetParameters().Select(p => Convert.ChangeType(arg, p.ParameterType)).ToArray();
                handler.Invoke(script, BindingFlags.DoNotWrapExceptions, null, args, null);
                return;
            }
        }
        throw new ArgumentException("nothing on the screen handles " + method);
    }

    public static T Find<T>() where T : UnityEngine.Object {
        return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault();
    }

    // What the screen shows: the active UI, the player, the zombies alive and the music.
    public static string Screen() {
        string ui = string.Join(" ", Find<Canvas>().GetComponentsInChildren<Transform>().Where(t => t.gameObject.activeInHierarchy).Skip(1).Select(t =>
            t.GetComponent<Text>() != null ? t.name + "=" + t.GetComponent<Text>().text
            : t.GetComponent<Image>() != null ? t.name + "=" + t.GetComponent<Image>().fillAmount.ToString("0.00") : t.name));
        PlayerController player = Find<PlayerController>();
        if (player != null) {
            ui += " | player " + player.GetStatus() + " hp " + player.Hp + " | zombies " + UnityEngine.Object.FindObjectsOfType<EnemyController>().Count(e => e.Hp > 0);
        }
        AudioSource music;
        if (GameMaster.AudioSources.TryGetValue("BackgroundMusic", out music) && music != null) {
            ui += " | music " + (music.isPlaying ? "playing" : music.isPaused ? "paused" : "stopped");
        }
        return "screen: " + ui;
    }

    // Marks the root of the UI.
    public class Canvas : MonoBehaviour {
    }

    private static GameObject Make(string name, Transform parent, float x = 0, float y = 0, float z = 0, bool active = true) {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, z);
        go.SetActive(active);
        return go;
    }

    private static T Make<T>(string name, Transform parent, bool active = true) where T : Component {
        return Make(name, parent, 0, 0, 0, active).AddComponent<T>();
    }

    private static void BuildMenu() {
        GameMaster master = Make<GameMaster>("GameMaster", null);
        master.SoundContainer = Make("SoundContainer", master.transform).transform;
        master.soundClick = Make<AudioSource>("ButtonClick", master.SoundContainer);
        Make<AudioSource>("BackgroundMusic", master.SoundContainer);
        Transform canvas = Make<Canvas>("Canvas", null).transform;
        HomeController home = Make<HomeController>("HomeController", null);
        home.MapIndex = Make("MapIndex", canvas);
        home.MapArray = Enumerable.Range(0, 3).Select(i => Make("Map" + i, canvas, active: false)).ToArray();
        home.Loading = Make<LoadingController>("Loading", canvas, false).gameObject;
    }

    private static BezierPath Path(string name, params Vector3[] points) {
        BezierPath path = Make<BezierPath>(name, null);
        path.ControlPoints = points;
        return path;
    }

    private static Transform Zombie(string name, float hp, bool boss) {
        GameObject zombie = Engine.Prefab(Make(name, null));
        zombie.tag = "EnemyBounder";
        zombie.layer = 11;
        zombie.AddComponent<SphereCollider>().isTrigger = true;
        EnemyController enemy = boss ? zombie.AddComponent<BossController>() : zombie.AddComponent<EnemyController>();
        enemy.Hp = hp;
        zombie.AddComponent<SteerPathFollowCompac>();
        zombie.AddComponent<Animator>();
        GameObject body = Make("Body", zombie.transform, 0, 1.4f, 0);
        body.tag = "Enemy";
        body.layer = 9;
        body.AddComponent<SphereCollider>().radius = 0.7f;
        return zombie.transform;
    }

    private static void BuildGame() {
        Transform canvas = Make<Canvas>("Canvas", null).transform;
        GameController game = Make<GameController>("GameController", null);
        game.BtnFire = Make("BtnFire", canvas);
        game.BtnRun = Make("BtnRun", canvas, active: false);
        game.BtnGrenade = Make("BtnGrenade", canvas, active: false);
        game.TxtGrenadeNumber = Make<Text>("TxtGrenadeNumber", canvas);
        game.BulletNumber = Make<Text>("TxtBulletNumber", canvas, false);
        game.TxtBulletNumber = game.BulletNumber.gameObject;
        game.UserHPBar = Make<Image>("HPBar", canvas);
        game.TargetCross = Make("TargetCross", canvas, active: false);
        Make("BtnPause", canvas);
        game.PanelPauseGame = Make("PanelPauseGame", canvas, active: false);
        game.PanelGameSetting = Make("PanelGameSetting", canvas, active: false);
        game.PanelGameOver = Make("PanelGameOver", canvas, active: false);
        game.PanelMissionClear = Make("PanelMissionClear", canvas, active: false);
        game.scoreStar2 = Make("Star2", game.PanelMissionClear.transform, active: false);
        game.scoreStar3 = Make("Star3", game.PanelMissionClear.transform, active: false);
        game.LighterMain = Make("Light", null).transform;
        game.BackgroundSound = new AudioClip();
        game.ListEnemyController = new[] { new RuntimeAnimatorController() };

        // The player runs along +z; the camera looks a little down, so the screen centre meets the
        // ground about 19 units ahead.
        Transform player = Make("Player", null).transform;
        game.Player = player;
        game.playerScript = player.gameObject.AddComponent<PlayerController>();
        game.playerScript.gameControllerScript = game;
        SteerPathFollowSmart run = player.gameObject.AddComponent<SteerPathFollowSmart>();
        run.gameControllerScript = game;
        run.Path = Path("PlayerPath", new Vector3(0, 0, 0), new Vector3(0, 0, 60));
        RifleController rifle = Make("Rifle", player, 0.3f, 1.4f, 0.4f).AddComponent<RifleController>();
        rifle.gameObject.AddComponent<AudioSource>();
        rifle.BulletPos = Make("BulletPos", rifle.transform, 0, 0, 0.5f).transform;
        game.playerScript.Rifle = rifle;
        game.CameraContainer = Make("CameraContainer", player, 0, 1.7f, 0).transform;
        game.CameraPos = Make<Camera>("CameraPos", game.CameraContainer).transform;
        game.CameraPos.localRotation = Quaternion.Euler(5, 0, 0);
        game.PlayerPosOnFire = Make("PlayerPosOnFire", game.CameraPos, 0, -1.7f, 0).transform;

        GameObject ground = Make("Ground", null, 0, -500, 0);
        ground.tag = "Ground";
        ground.layer = 10;
        ground.AddComponent<SphereCollider>().radius = 500;

        // Seven paths from far ahead down to the start of the player's path.
        game.ListZombiePath = Enumerable.Range(0, 7).Select(i => Path("ZombiePath" + i, new Vector3((i - 3) * 0.5f, 0, 70), new Vector3(0, 0, -5))).ToArray();
        game.ZombieAttackPoint = Make("ZombieAttackPoint", null).transform;
        for (int z = 4; z < 60; z += 12) {
            Transform group = Make("Group" + z, game.ZombieAttackPoint, 0, 0, z).transform;
            for (int x = -3; x <= 3; x += 3) {
                Make("Spawn", group, x, 0, 10 + Math.Abs(x)).transform.rotation = Quaternion.Euler(0, 180, 0);
            }
        }
        game.ListZombiePrefab = new[] { Zombie("ZombieA", 100, false), Zombie("ZombieB", 140, false) };
        game.ListBossPrefab = new[] { Zombie("Boss", 1000, true) };
        game.ListZombiePrefabFar = new[] { Engine.Prefab(Make("ZombieFar", null)).transform };
        BezierPath[] farPaths = { Path("FarPath0", new Vector3(-30, 0, 0), new Vector3(-40, 8, 30), new Vector3(-30, 0, 60)), Path("FarPath1", new Vector3(30, 0, 60), new Vector3(30, 0, 0)) };
        for (int i = 0; i < 3; i++) {
            ZombieMoveFar far = Make<ZombieMoveFar>("ZombieMoveFar" + i, null);
            far.ListPath = farPaths;
            far.byDist = i % 2 == 1;
        }

        GameObject bullet = Engine.Prefab(Make("Bullet", null));
        bullet.AddComponent<Rigidbody>();
        bullet.AddComponent<BulletController>();
        rifle.prefabBullet = bullet.transform;
        rifle.prefabFireEffect = Engine.Prefab(Make("FireEffect", null)).transform;
        rifle.soundFireEffect = new AudioClip();
        GameObject grenade = Engine.Prefab(Make("Grenade", null));
        grenade.AddComponent<Rigidbody>().useGravity = true;
        grenade.AddComponent<SphereCollider>().radius = 0.1f;
        grenade.AddComponent<AudioSource>();
        GrenadeController grenadeScript = grenade.AddComponent<GrenadeController>();
        grenadeScript.Model = Make("Model", grenade.transform);
        grenadeScript.explosionExffectPrefab = Engine.Prefab(Make("Explosion", null)).transform;
        game.playerScript.GrenadePrefab = grenade.transform;
    }
}
