using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingController : MonoBehaviour {
    // Sits on the Loading screen, so it starts when OpenMission shows it.
    void Start () {
        SceneManager.LoadScene(1);
    }
}
