/*
 * Keeps one object alive across scene loads that holds the player's progress, settings, current
 * mission and sound registry; other scripts reach it through static members that forward to
 * staticScript. Awake destroys any extra copy, sets the keys for EncryptedPlayerPrefs and maps
 * each AudioSource under SoundContainer by its object name. Start then loads the touch sensitivity
 * and the unlocked level. Volume, sensitivity and level changes are written straight to
 * EncryptedPlayerPrefs. Interstitial ads are requested when a mission starts and shown when it
 * ends.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;

public class GameMaster : MonoBehaviour {
    public InterstitialAd interstitial;
    public float SensitivityTouch;
    public static GameMaster staticScript;
    private int userLevel;
    public AudioSource soundClick;
    public Transform SoundContainer;
    public float BGMVolume,SFXVolume;
    public bool SFXMuted,BGMMuted;
    private int missionLevel;
    public float _bgInitSound = 1.0f;
    private int rifleIdInUse = 201;
    private int helmetIdInUse = 301;
    private int currMapId;
    private LevelInfo currLevelInfo;
    public static Dictionary<string, AudioSource> AudioSources = new Dictionary<string, AudioSource>();

    private void Awake() {
        // DontDestroyOnLoad runs before the duplicate check. When a scene brings a second
        // GameMaster, that new one destroys itself at once and returns, leaving the first instance
        // and staticScript in place.
        DontDestroyOnLoad(this.gameObject);
        if (FindObjectsOfType(GetType()).Length > 1) {
            DestroyImmediate(this.gameObject);
            return;
        }
        this.currMapId = -1;
        // Set before the first EncryptedPlayerPrefs read just below.
        EncryptedPlayerPrefs.keys = new string[] { "KEY_PLACEHOLDER_1","KEY_PLACEHOLDER_2","KEY_PLACEHOLDER_3","KEY_PLACEHOLDER_4" };
        GameMaster.staticScript = this;
        SFXVolume = EncryptedPlayerPrefs.GetFloat("SFXVolume", 1f);
        BGMVolume = EncryptedPlayerPrefs.GetFloat("BGMVolume", 1f);
        loadSoundFX();
    }

    private void Start () {
        SensitivityTouch = EncryptedPlayerPrefs.GetFloat("SensitivityTouch", 120);
        LoadUserData();
        // AudioListener.volume scales every source except the background music, which sets
        // ignoreListenerVolume, so SFXVolume acts as the effects level.
        AudioListener.volume = SFXVolume;
        currMapId = -1;
    }
	
	private void Update () {
	}

    public static void ShowFullBanner() {
        GameMaster.staticScript.ShowInterstitial();
    }

    private void RequestInterstitial() {
        // Builds a new ad object on each call and starts loading it; ShowInterstitial shows it
        // only once it is loaded and otherwise logs and skips.
        interstitial = new InterstitialAd("ADMOB_INTERSTITIAL_UNIT_ID_PLACEHOLDER");
        AdRequest request = new AdRequest.Builder().AddTestDevice("TEST_DEVICE_ID_PLACEHOLDER")
            .Build();
        interstitial.LoadAd(request);
    }

    private void ShowInterstitial() {
        if (interstitial.IsLoaded()) {
            interstitial.Show();
        } else {
            Debug.Log("Interstitial is not ready yet.");
        }
    }

    public static void reloadInterstitial() {
        // Reuses the existing ad object and requests again only when nothing is loaded;
        // preloadInterstitial must have run first so that interstitial is set.
        if (!GameMaster.staticScript.interstitial.IsLoaded()) {
            AdRequest request = new AdRequest.Builder().AddTestDevice("TEST_DEVICE_ID_PLACEHOLDER").Build();
            GameMaster.staticScript.interstitial.LoadAd(request);
        }
    }

    public static void preloadInterstitial() {
        GameMaster.staticScript.RequestInterstitial();
    }

    public void LoadUserData() {
        // A new player starts at level 101.
        userLevel = EncryptedPlayerPrefs.GetInt("user_level", 101);
    }

    public static int UserLevel {
        get {
            return GameMaster.staticScript.userLevel;
        }
        set {
            // Once the stored level is 124 or higher, further sets are ignored in memory and in
            // prefs. Below that, any value is stored, lower ones included; for example, setting
            // 130 from 123 stores 130, and later sets then do nothing.
            if (GameMaster.staticScript.userLevel >= 124) {
                return;
            }
            GameMaster.staticScript.userLevel = value;
            EncryptedPlayerPrefs.SetInt("user_level", GameMaster.staticScript.userLevel);
        }
    }

    public static void PlaySoundFX(string id) {
        // The dictionary indexer throws KeyNotFoundException for an id that is not the name of a
        // registered source.
        AudioSources[id].Play();
    }

    public static void ChangeVolumeSoundEffect(float vol) {
        // Changes only the soundClick source, not AudioListener.volume or SFXVolume.
        GameMaster.staticScript.soundClick.volume = vol;
    }

    public void loadSoundFX() {
        // Rebuilt from scratch; if two children share a name, the source found last is kept.
        AudioSources = new Dictionary<string, AudioSource>();
        AudioSource[] sources = this.SoundContainer.gameObject.GetComponentsInChildren<AudioSource>();
        for (int i = 0; i < sources.Length; i++) {
            AudioSources[sources[i].gameObject.name] = sources[i];
            DontDestroyOnLoad(sources[i]);
        }
    }

    public static void StopSoundFX(string id) {
        AudioSources[id].Stop();
    }

    public static void LoadSoundBackground(AudioClip clip) {
        // Looks the child up by name on each call and stores it under the same key. The clip
        // loops, its volume follows BGMVolume, and it ignores AudioListener.volume, so the effects
        // level leaves it unchanged.
        AudioSources["BackgroundMusic"] = GameMaster.staticScript.SoundContainer.FindChild("BackgroundMusic")
            .GetComponent<AudioSource>();
        AudioSources["BackgroundMusic"].clip = clip;
        AudioSources["BackgroundMusic"].loop = true;
        SetBGMVolume(GameMaster.staticScript.BGMVolume);
        AudioSources["BackgroundMusic"].ignoreListenerVolume = true;
        AudioSources["BackgroundMusic"].Play();
    }

    public static void StopBackgroundSound() {
        // The indexer throws if no BackgroundMusic entry was ever registered; the null check
        // covers only a destroyed source.
        if (GameMaster.AudioSources["BackgroundMusic"] != null) {
            GameMaster.AudioSources["BackgroundMusic"].Stop();
        }

    }

    public static void PauseBackgroundSound() {
        if (GameMaster.AudioSources["BackgroundMusic"] != null) {
            GameMaster.AudioSources["BackgroundMusic"].Pause();
        }
    }

    public static void UnpauseBackgroundSound() {
        if (GameMaster.AudioSources["BackgroundMusic"] != null) {
            GameMaster.AudioSources["BackgroundMusic"].UnPause();
        }
    }

    public static void SetSFXVolume(float volume) {
        // Clamped to 0 to 1. While muted, the listener keeps its current level, but the new value
        // is still saved.
        volume = Mathf.Clamp(volume, 0.0f, 1.0f);
        if (!GameMaster.staticScript.SFXMuted) {
            AudioListener.volume = volume;
        }
        GameMaster.staticScript.SFXVolume = volume;
        EncryptedPlayerPrefs.SetFloat("SFXVolume", volume);
    }

    public static void SetBGMVolume(float volume) {
        volume = Mathf.Clamp(volume, 0.0f, 1.0f);
        if (!GameMaster.staticScript.BGMMuted) {
            // The music level is _bgInitSound times the setting; for example, 1.0 × 0.6 gives 0.6.
            GameMaster.AudioSources["BackgroundMusic"].volume = GameMaster.staticScript._bgInitSound * volume;
        }
        GameMaster.staticScript.BGMVolume = volume;
        EncryptedPlayerPrefs.SetFloat("BGMVolume", volume);
    }

    public static float GetSFXVolume() {
        return GameMaster.staticScript.SFXVolume;
    }

    public static float GetBGMVolume() {
        return GameMaster.staticScript.BGMVolume;
    }

    public static void SetSensitivityTouch(float val) {
        // Clamped to 20 to 220; the default read in Start is 120.
        val = Mathf.Clamp(val, 20, 220);
        GameMaster.staticScript.SensitivityTouch = val;
        EncryptedPlayerPrefs.SetFloat("SensitivityTouch", val);
    }

    public static float GetSensitivityTouch() {
        return GameMaster.staticScript.SensitivityTouch;
    }

    private void OnHideUnity(bool isGameShown) {
        if (!isGameShown) {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        } else {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Level number of the mission being played, set by HomeController.OpenMission and
    /// PlayNextMission; unlike UserLevel, it is not saved.
    /// </summary>
    public static int MissionLevel {
        get {
            return GameMaster.staticScript.missionLevel;
        }
        set {
            GameMaster.staticScript.missionLevel = value;
        }
    }

    /// <summary>
    /// -1 means no map is open; HomeController reopens the stored map when its scene starts.
    /// </summary>
    public static int CurrMapId {
        get {
            return GameMaster.staticScript.currMapId;
        }
        set {
            GameMaster.staticScript.currMapId = value;
        }
    }

    /// <summary>
    /// LevelInfo is a struct, so it is copied in and out; to change it, assign a whole new
    /// LevelInfo.
    /// </summary>
    public static LevelInfo CurrLevelInfo {
        get {
            return GameMaster.staticScript.currLevelInfo;
        }
        set {
            GameMaster.staticScript.currLevelInfo = value;
        }
    }
}
