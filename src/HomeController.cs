/*
 * Drives the map selection menu. It shows one map panel at a time and records the choice in
 * GameMaster.CurrMapId, so returning to this scene reopens that map. When a mission is picked, it
 * stores the mission number and loads its LevelInfo before showing the loading object.
 */
using UnityEngine;

public class HomeController : MonoBehaviour {
    public GameObject Loading;
    public GameObject MapIndex;
    public GameObject[] MapArray;
    private int CurrMapId;

    void Start () {
        // -1 means no map was open when the scene was last left.
        if (GameMaster.CurrMapId > -1) {
            this.OnlickOpenMapDefault(GameMaster.CurrMapId);
        }
    }

    public void OnlickOpenMap(int mapId) {
        this.CurrMapId = mapId;
        GameMaster.CurrMapId = mapId;
        this.MapArray[mapId].SetActive(true);
        this.MapIndex.SetActive(false);
        GameMaster.PlaySoundFX("ButtonClick");
    }

    public void OnlickOpenMapDefault(int mapId) {
        // Same as OnlickOpenMap but without the click sound; used to restore the map at start.
        this.CurrMapId = mapId;
        GameMaster.CurrMapId = mapId;
        this.MapArray[mapId].SetActive(true);
        this.MapIndex.SetActive(false);
    }

    public void OnClickBackToListMap() {
        this.MapArray[this.CurrMapId].SetActive(false);
        GameMaster.CurrMapId = -1;
        this.MapIndex.SetActive(true);
        GameMaster.PlaySoundFX("ButtonClick");
    }

    public void OpenMission(int mission) {
        GameMaster.PlaySoundFX("ButtonClick");
        GameMaster.MissionLevel = mission;
        // Parses the level file right away, which throws if no resource exists for that mission
        // number.
        GameMaster.CurrLevelInfo = new LevelInfo(mission);
        Loading.SetActive(true);
    }
}
