/*
 * Six Inspector-assigned Text labels, each with a setter that replaces the label's whole text with
 * a preformatted string; PlayerController_v4 calls these every frame to show time, lap time,
 * speed, score and high score.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasUIController : MonoBehaviour {
    [SerializeField] private Text time = null;
    [SerializeField] private Text lapTime = null;
    [SerializeField] private Text highScore = null;
    [SerializeField] private Text score = null;
    [SerializeField] private Text gear = null;
    [SerializeField] private Text speed = null;
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }
    /// <summary>
    /// Nothing here formats or checks the value, so the caller decides the final wording, such as
    /// the seconds'centiseconds lap string.
    /// </summary>
    public void updateTime(string s) {
        time.text = s;
    }
    public void updateLapTime(string s) {
        lapTime.text = s;
    }
    public void updateHighScore(string s) {
        highScore.text = s;
    }
    public void updateScore(string s) {
        score.text = s;
    }
    public void updateGear(string s) {
        gear.text = s;
    }
    public void updateSpeed(string s) {
        speed.text = s;
    }
}
