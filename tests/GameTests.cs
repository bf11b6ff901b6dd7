/*
 * Drives the game's menus, settings, level loading and combat through the scene helpers, clicking
 * named buttons and advancing simulated time instead of calling game logic directly where it can.
 * Each test starts from the constructor's reset. Most then open the home scene with Scenes.Start,
 * and gameplay tests enter a level through Mission. Assertions read scene objects, GameMaster
 * statics and EncryptedPlayerPrefs. Tests share static state such as GameMaster, Time, Input,
 * culture and level files on disk, so they rely on running one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in is one world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
    /// <summary>
    /// Clearing the world and all prefs before every test keeps saved volumes, UserLevel and
    /// GameMaster.staticScript from one test from leaking into the next.
    /// </summary>
    public GameTests() {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Clicks OpenMission with the level as text, then waits 0.05 s so the loading screen can hand
    /// over to the game scene before the GameController is looked up. The level's file must exist,
    /// or LevelInfo fails (see the level file test).
    /// </summary>
    private static GameController Mission(int level) {
        Scenes.Start();
        Scenes.Click("OpenMission", level.ToString());
        Scenes.Wait(0.05f);
        return Scenes.Find<GameController>();
    }

    /// <summary>
    /// Writes key=value lines, one per line, into Resources/Data/Level beside the test binaries
    /// under the level_N.txt name that LevelInfo reads.
    /// </summary>
    private static void WriteLevel(int level, string text) {
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources/Data/Level/level_" + level + ".txt"), text);
    }

    /// <summary>
    /// Counts only enemies with Hp above zero. Dead ones can stay in the scene, which is why some
    /// tests count every EnemyController instead.
    /// </summary>
    private static int Alive() {
        return Object.FindObjectsOfType<EnemyController>().Count(e => e.Hp > 0);
    }

    /// <summary>
    /// Background music is fetched by name from GameMaster.AudioSources rather than through a
    /// field.
    /// </summary>
    private static AudioSource Music() {
        return GameMaster.AudioSources["BackgroundMusic"];
    }

    [Fact]
    public void GameMasterLivesOnceAndLoadsWhatWasSaved() {
        Scenes.Start();
        GameMaster.SetSFXVolume(0.3f);
        GameMaster.SetSensitivityTouch(50);
        GameMaster.UserLevel = 105;
        Engine.Reset();
        Scenes.Start();
        GameMaster first = GameMaster.staticScript;
        SceneManager.LoadScene(0);
        Engine.Frame();
        Assert.Same(first, GameMaster.staticScript);
        Assert.Single(Object.FindObjectsOfType<GameMaster>());
        Assert.Equal(0.3f, AudioListener.volume);
        Assert.Equal(50, GameMaster.GetSensitivityTouch());
        Assert.Equal(105, GameMaster.UserLevel);
    }

    [Fact]
    public void SoundsPlayByNameAndMusicLoadsPausesAndStops() {
        Scenes.Start();
        GameMaster.PlaySoundFX("ButtonClick");
        Assert.True(GameMaster.staticScript.soundClick.isPlaying);
        GameMaster.StopSoundFX("ButtonClick");
        Assert.False(GameMaster.staticScript.soundClick.isPlaying);
        AudioClip clip = new AudioClip();
        GameMaster.LoadSoundBackground(clip);
        Assert.True(Music().isPlaying && Music().loop && Music().ignoreListenerVolume && Music().clip == clip);
        GameMaster.PauseBackgroundSound();
        Assert.True(Music().isPaused && !Music().isPlaying);
        GameMaster.UnpauseBackgroundSound();
        Assert.True(Music().isPlaying);
        GameMaster.StopBackgroundSound();
        Assert.False(Music().isPlaying);
    }

    [Fact]
    public void VolumesAndSensitivityAreClampedSavedAndMutedVolumesOnlyStored() {
        Scenes.Start();
        GameMaster.SetSFXVolume(1.5f);
        GameMaster.SetBGMVolume(-1);
        Assert.Equal(1, AudioListener.volume);
        Assert.Equal(0, Music().volume);
        GameMaster.staticScript.SFXMuted = GameMaster.staticScript.BGMMuted = true;
        GameMaster.SetSFXVolume(0.2f);
        GameMaster.SetBGMVolume(0.7f);
        Assert.Equal(1, AudioListener.volume);
        Assert.Equal(0, Music().volume);
        Assert.Equal(0.2f, EncryptedPlayerPrefs.GetFloat("SFXVolume", 1));
        GameMaster.SetSensitivityTouch(500);
        Assert.Equal(220, GameMaster.GetSensitivityTouch());
        GameMaster.SetSensitivityTouch(5);
        Assert.Equal(20, EncryptedPlayerPrefs.GetFloat("SensitivityTouch", 0));
    }

    [Fact]
    public void UserLevelIsSavedAndCappedAt124() {
        Scenes.Start();
        Assert.Equal(101, GameMaster.UserLevel);
        GameMaster.UserLevel = 124;
        GameMaster.UserLevel = 110;
        Assert.Equal(124, GameMaster.UserLevel);
        Assert.Equal(124, EncryptedPlayerPrefs.GetInt("user_level", 0));
    }

    [Fact]
    public void InterstitialIsPreloadedShownOnlyWhenLoadedAndReloaded() {
        GameController game = Mission(101);
        Assert.True(GameMaster.staticScript.interstitial.IsLoaded());
        TextWriter stdout = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        game.ShowGameOver();
        game.ShowMissionClear();
        Console.SetOut(stdout);
        // Splitting on newline gives one entry per printed line. Assert.Single fails on zero or
        // two ad lines.
        Assert.Single(output.ToString().Split('\n'), l => l.StartsWith("ad: "));
        GameMaster.reloadInterstitial();
        Assert.True(GameMaster.staticScript.interstitial.IsLoaded());
    }

    [Fact]
    public void MenuOpensMapsGoesBackAndReopensTheRememberedMap() {
        Scenes.Start();
        HomeController home = Scenes.Find<HomeController>();
        Scenes.Click("OnlickOpenMap", "2");
        Assert.True(home.MapArray[2].activeSelf && !home.MapIndex.activeSelf);
        Scenes.Click("OnClickBackToListMap");
        Assert.True(!home.MapArray[2].activeSelf && home.MapIndex.activeSelf);
        Assert.Equal(-1, GameMaster.CurrMapId);
        Scenes.Click("OnlickOpenMap", "1");
        // The click from opening map 1 is stopped first, so the final check shows the reload
        // itself plays no click.
        GameMaster.StopSoundFX("ButtonClick");
        SceneManager.LoadScene(0);
        Engine.Frame();
        home = Scenes.Find<HomeController>();
        Assert.True(home.MapArray[1].activeSelf && !home.MapIndex.activeSelf);
        Assert.False(GameMaster.staticScript.soundClick.isPlaying);
    }

    [Fact]
    public void OpenMissionReadsTheLevelAndTheLoadingScreenLoadsTheGame() {
        Scenes.Start();
        Scenes.Click("OpenMission", "108");
        Assert.Equal(108, GameMaster.MissionLevel);
        Assert.Equal(1, GameMaster.CurrLevelInfo.HaveBoss);
        Assert.True(Scenes.Find<HomeController>().Loading.activeSelf);
        Engine.Frame();
        Assert.NotNull(Scenes.Find<GameController>());
    }

    [Fact]
    public void LevelFilesOverrideDefaultsInAnyLocaleAndMustExist() {
        WriteLevel(900, "enemy_speed_max=2.5\nsomething_new=7\nlighter_rota=10.25\nuser_hp=80\n");
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        LevelInfo info = new LevelInfo(900);
        // The culture is put back before the asserts so later tests parse and format invariantly.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal(2.5f, info.EnemySpeedMax);
        Assert.Equal(10.25f, info.LighterRota);
        Assert.Equal(80, info.UserHP);
        Assert.Equal(3, info.GrenadeNum);
        Assert.Throws<NullReferenceException>(() => new LevelInfo(999));
    }

    [Fact]
    public void LevelStartSetsLightGrenadesHpBarAndMusic() {
        GameController game = Mission(101);
        Assert.Equal(297.2f, game.LighterMain.eulerAngles.y, 2);
        Assert.Equal("3", game.TxtGrenadeNumber.text);
        Assert.Equal(1, game.UserHPBar.fillAmount);
        Assert.True(Music().isPlaying && Music().clip == game.BackgroundSound);
        Assert.Null(Scenes.Find<BossController>());
    }

    [Fact]
    public void BossLevelGetsABossOnACutPathThatWalksToThePlayerAndClearsWhenKilled() {
        WriteLevel(901, "have_boss=1\nstart_index_path=10\nend_index_path=30\n");
        GameController game = Mission(901);
        Scenes.Wait(0.05f);
        BossController boss = Scenes.Find<BossController>();
        Vector3[] path = boss.GetComponent<SteerPathFollowCompac>().Path;
        Assert.Equal(20, path.Length);
        Assert.Contains(game.ListZombiePath.Skip(3).Take(2), p => p.GetPathArray()[10] == path[0]);
        float before = Vector3.Distance(boss.transform.position, game.Player.position);
        Scenes.Wait(2);
        Assert.True(Vector3.Distance(boss.transform.position, game.Player.position) < before - 5);
        boss.TakeDamage(boss.Hp);
        Assert.True(game.PanelMissionClear.activeSelf);
    }

    [Fact]
    public void AGroupSpawnsOnceWhenThePlayerComesNearItsAttackPoint() {
        GameController game = Mission(101);
        Scenes.Click("Fire");
        Transform near = game.ZombieAttackPoint.FindChild("Group4");
        Scenes.Wait(1);
        Assert.Equal(0, Alive());
        game.Player.position = near.position + new Vector3(1.4f, 0, 0);
        Scenes.Wait(3);
        Assert.Equal(3, Object.FindObjectsOfType<EnemyController>().Length);
        Assert.Equal("added", near.name);
    }

    [Fact]
    public void FireAndGoSwapCameraButtonsAndStatusAndGoIsIgnoredWhileRunning() {
        GameController game = Mission(101);
        Scenes.Click("Go");
        Assert.True(game.BtnFire.activeSelf);
        Scenes.Click("Fire");
        Assert.Equal(PlayerController.PLAYER_STATUS.FIRE, game.playerScript.GetStatus());
        Assert.True(!game.BtnFire.activeSelf && game.BtnRun.activeSelf && game.BtnGrenade.activeSelf && game.TargetCross.activeSelf);
        Assert.True(game.CameraPos.parent == null && game.Player.parent == game.PlayerPosOnFire);
        GameMaster.SetSensitivityTouch(50);
        Input.mouseX = 10;
        Engine.Frame();
        Assert.Equal(5, game.Player.eulerAngles.y, 3);
        Scenes.Click("Go");
        Assert.Equal(PlayerController.PLAYER_STATUS.RUN, game.playerScript.GetStatus());
        Assert.True(game.BtnFire.activeSelf && !game.BtnRun.activeSelf && game.CameraPos.parent == game.CameraContainer);
    }

    [Fact]
    public void TheRifleShootsAtTheScreenCentreAndKillsZombies() {
        GameController game = Mission(101);
        Scenes.Wait(1);
        Scenes.Click("Fire");
        Scenes.Wait(1.5f);
        Input.held = true;
        Engine.Frame();
        BulletController bullet = Scenes.Find<BulletController>();
        Assert.Equal(25, bullet.Damage);
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        RaycastHit hit;
        // The mask 1 << 9 | 1 << 10 hits layers 9 and 10 only, within 50 units of a ray through
        // the screen centre.
        Assert.True(Physics.Raycast(ray, out hit, 50, 1 << 9 | 1 << 10));
        Vector3 aim = (hit.point - game.playerScript.Rifle.BulletPos.position).normalized;
        // A dot product above 0.999 between unit vectors means the bullet flies almost exactly
        // from the rifle's BulletPos toward the hit point.
        Assert.True(Vector3.Dot(aim, bullet.GetComponent<Rigidbody>().velocity.normalized) > 0.999f);
        Scenes.Wait(3);
        Assert.Contains(Object.FindObjectsOfType<EnemyController>(), e => e.Hp <= 0);
    }

    [Fact]
    public void GrenadesAreCountedThrownOnlyWhileAimingAndBlowUpTheZombies() {
        GameController game = Mission(101);
        Scenes.Wait(1);
        Scenes.Click("Fire");
        Scenes.Wait(4);
        int before = Alive();
        for (int i = 0; i < 4; i++) {
            Scenes.Click("OnClickUseGrenade");
            Scenes.Click("OnClickUseGrenade");
            Scenes.Wait(0.6f);
        }
        Assert.Equal("0", game.TxtGrenadeNumber.text);
        Assert.Equal(3, Object.FindObjectsOfType<GrenadeController>().Length);
        Scenes.Wait(4);
        Assert.True(Alive() < before);
    }

    [Fact]
    public void AGrenadeIsArmedAfterASecondExplodesOnceAndHitsOnlyNearZombies() {
        GameController game = Mission(101);
        Scenes.Click("Fire");
        GrenadeController grenade = Object.Instantiate(game.playerScript.GrenadePrefab, new Vector3(0, 0.05f, 20), Quaternion.identity).GetComponent<GrenadeController>();
        EnemyController[] zombies = new EnemyController[2];
        for (int i = 0; i < 2; i++) {
            zombies[i] = Object.Instantiate(game.ListZombiePrefab[0], new Vector3(0, 0, 22 + 4 * i), Quaternion.identity).GetComponent<EnemyController>();
            zombies[i].PlayerRef = game.Player;
            zombies[i].GetComponent<SteerPathFollowCompac>().enabled = false;
        }
        grenade.GetComponent<Rigidbody>().velocity = Vector3.up * -1;
        Scenes.Wait(0.9f);
        Assert.True(grenade.Model != null);
        Scenes.Wait(4.5f);
        Assert.True(grenade.Model == null);
        grenade.Explosion();
        Scenes.Wait(0.1f);
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Explosion");
        Assert.True(zombies[0].Hp <= 0 && zombies[1].Hp > 0);
    }

    [Fact]
    public void PauseStopsTimeAndTheSettingsPanelSwapsWithIt() {
        GameController game = Mission(101);
        Scenes.Click("ShowPauseGame");
        Vector3 at = game.Player.position;
        Scenes.Wait(1);
        Assert.Equal(at, game.Player.position);
        Assert.True(game.PanelPauseGame.activeSelf && Music().isPaused);
        Scenes.Click("ShowGameSeting");
        Assert.True(game.PanelGameSetting.activeSelf && !game.PanelPauseGame.activeSelf);
        Scenes.Click("HideGameSeting");
        Assert.True(!game.PanelGameSetting.activeSelf && game.PanelPauseGame.activeSelf);
        Scenes.Click("HidePauseGame");
        Scenes.Wait(1);
        Assert.NotEqual(at, game.Player.position);
        Assert.True(!game.PanelPauseGame.activeSelf && Music().isPlaying);
    }

    [Fact]
    public void ZombiesInReachWearThePlayerDownToGameOver() {
        GameController game = Mission(101);
        Scenes.Wait(1);
        Scenes.Click("Fire");
        Scenes.Wait(30);
        Assert.Equal(0, game.playerScript.Hp);
        Assert.Equal(0, game.UserHPBar.fillAmount);
        Assert.True(game.PanelGameOver.activeSelf && Time.timeScale == 0 && !Music().isPlaying);
    }

    [Fact]
    public void RunningToThePathsEndClearsTheMissionAndUnlocksTheNext() {
        GameController game = Mission(101);
        Scenes.Wait(25);
        Assert.True(game.PanelMissionClear.activeSelf);
        Assert.Equal(102, GameMaster.UserLevel);
        Assert.InRange(EncryptedPlayerPrefs.GetInt("level_cleared_101", 0), 1, 3);
    }

    [Fact]
    public void StarsCountClearTimeAndHpAndAReplayOnlyStoresMore() {
        GameController game = Mission(101);
        game.playerScript.Hp = 40;
        game.ShowMissionClear();
        Assert.True(game.scoreStar2.activeSelf && !game.scoreStar3.activeSelf);
        Assert.Equal(2, EncryptedPlayerPrefs.GetInt("level_cleared_101", 0));
        foreach (int hp in new[] { 40, 100 }) {
            Scenes.Click("ReplayGame");
            game = Scenes.Find<GameController>();
            Scenes.Wait(0.05f);
            game.playerScript.Hp = hp;
            // Time.time is pushed forward only in the HP 40 round, so that round counts as a slow
            // clear.
            Time.time += hp == 40 ? 200 : 0;
            game.ShowMissionClear();
            Assert.Equal(hp == 100 ? 2 : 0, new[] { game.scoreStar2, game.scoreStar3 }.Count(s => s.activeSelf));
            Assert.Equal(hp == 40 ? 2 : 3, EncryptedPlayerPrefs.GetInt("level_cleared_101", 0));
        }
        GameMaster.MissionLevel = GameMaster.UserLevel = 124;
        GameMaster.CurrLevelInfo = new LevelInfo(124);
        game.ShowMissionClear();
        Assert.Equal(3, EncryptedPlayerPrefs.GetInt("level_cleared_124", 0));
    }

    [Fact]
    public void NextMissionOnlyBelowUserLevelAndExitReturnsToTheMenu() {
        Mission(101);
        Scenes.Click("PlayNextMission");
        Assert.NotNull(Scenes.Find<HomeController>());
        GameMaster.UserLevel = 103;
        Scenes.Click("OpenMission", "101");
        Engine.Frame();
        Scenes.Click("ShowPauseGame");
        Scenes.Click("PlayNextMission");
        Assert.Equal(102, GameMaster.CurrLevelInfo.Level);
        Assert.Equal(1, Time.timeScale);
        Assert.NotNull(Scenes.Find<GameController>());
        Scenes.Click("ExitGame");
        Assert.NotNull(Scenes.Find<HomeController>());
    }

    [Fact]
    public void HudCountsBulletsAndHpAndDeadZombiesLeaveTheMapList() {
        GameController game = Mission(101);
        Scenes.Wait(1);
        Scenes.Click("Fire");
        Input.held = true;
        Scenes.Wait(5.5f);
        Assert.Equal("0", game.BulletNumber.text);
        Input.held = false;
        Scenes.Wait(2);
        Assert.Equal("30", game.BulletNumber.text);
        // ListZombieInMap is private, so it is read by reflection. Its count must match the living
        // enemies, meaning dead ones have been removed.
        List<Transform> inMap = (List<Transform>)typeof(GameController).GetField("ListZombieInMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        Assert.Equal(Alive(), inMap.Count);
        Assert.True(Alive() < 3);
    }

    [Fact]
    public void FarZombiesWalkTheirPathsByTOrByDistanceTurningOnlyAround() {
        Mission(101);
        ZombieMoveFar[] far = Object.FindObjectsOfType<ZombieMoveFar>();
        Scenes.Wait(0.05f);
        Assert.All(far, z => Assert.Contains(z.ListPath, p => p.GetPositionByT(0) == z.transform.position));
        foreach (ZombieMoveFar zombie in far) {
            zombie.speed = 60;
        }
        Scenes.Wait(1.5f);
        Assert.All(far.Where(z => !z.byDist), z => Assert.Contains(z.ListPath, p => p.GetPositionByT(1) == z.transform.position));
        Assert.All(far.Where(z => z.byDist), z => Assert.True(Math.Abs(z.transform.forward.y) < 1e-4f && z.transform.forward != Vector3.forward));
    }
}
