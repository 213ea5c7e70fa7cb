/*
 * Starts loading the main scene in the background with activation held, resets the run counters in
 * PlayerStats, and lets the scene activate on the first key press.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScreenController : MonoBehaviour {

    AsyncOperation loadTrackScene;

    void Awake()
    {
        Resolution screenResolution = Screen.currentResolution;
        // Height is width / 16 * 9 in integer arithmetic, so 1920 gives 1080 and 1366 gives 765.
        Screen.SetResolution(screenResolution.width, (screenResolution.width / 16 * 9), true);
    }

    // Use this for initialization
    void Start () {
        loadTrackScene = SceneManager.LoadSceneAsync(PlayerStats.MainSceneName);
        loadTrackScene.allowSceneActivation = false;

        PlayerStats.DeathCount = 0;
        PlayerStats.Score = 0;
        PlayerStats.Level = 0;
    }
	
	// Update is called once per frame
	void Update () {
        if (Input.anyKeyDown)
        {
            loadTrackScene.allowSceneActivation = true;
        }
	}
}
