/*
 * Drives a keyboard-controlled car through a timed lap with a CharacterController. FixedUpdate
 * builds speed from the accelerate keys and friction and moves the car along its forward axis.
 * Update reapplies the speed cap from the ground below the car, toggles gears, refreshes the Text
 * labels and dispatches on a state machine. Trigger entries move that state from ready through
 * straight and turn to finish. During a turn the car auto-rotates so that it sweeps the corner
 * angle over the corner's arc length. On finish, the score is appended to a local high-score file
 * and FinishScene is loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerController_v2 : MonoBehaviour {
    [SerializeField] private float acceleration = 0f;
    [SerializeField] private float friction = 0f;
    private float speed = 0f;
    [SerializeField] private float maxSpeed = 0f;
    [SerializeField] private float rotateDegreeP = 0f;
    [SerializeField] private float rotateDegreeS = 0f;
    /// <summary>
    /// True gives one rotateDegreeP step per key press; false gives continuous turning at
    /// rotateDegreeS degrees per second while the key is held.
    /// </summary>
    [SerializeField] private bool rotatePorS = false;

    [SerializeField] private bool maxGear = false;
    [SerializeField] private Text gear = null;
    private float currentMaxSpeed;

    [SerializeField] private Text time = null;
    [SerializeField] private Text lapTime = null;
    [SerializeField] private Text highScore = null;
    [SerializeField] private Text score = null;

    /// <summary>
    /// Started in Start, it drives both the 90-second countdown and the lap-time label.
    /// </summary>
    Stopwatch timer = null;


    float cornerDegree;
    float cornerArcLength;

    private void Start() {
        timer = new Stopwatch();
        timer.Start();

        // Prepare moves this on to ready on the first Update, so the car is in ready until it
        // first crosses the Finish trigger.
        currentState = PlayerState.prepare;

        resetCorner();
        // Applies the starting gear's turn rate, speed cap and label before the first frame.
        gearShift();

        playerName = "T";

    }

    private void Update() {
        // Runs before the gear toggle and the state dispatch, so maxSpeed reflects the ground and
        // the gear for this frame before FixedUpdate clamps to it.
        updateOrangeRaycast();

        if (Input.GetKeyDown(KeyCode.E)) {
            maxGear = !maxGear;
            gearShift();
        }

        // updateUI can set the finish state when time runs out, and the switch below sees that in
        // the same frame.
        updateUI();


        switch (currentState) {
            case PlayerState.prepare: Prepare(); break;
            case PlayerState.ready:
            case PlayerState.straight: updateScore(); updatePlayerRotation(); break;
            case PlayerState.turn: updateScore(); updatePlayerRotation(); updateCornerRotation(); break;
            // Writes the score entry before leaving the scene; nothing below runs for finish
            // except this.
            case PlayerState.finish: Save(); SceneManager.LoadScene("FinishScene"); break;
            default: break;
        }

    }
    private void FixedUpdate() {
        // J and W both accelerate; speed grows by acceleration per second up to maxSpeed, which
        // updateOrangeRaycast and gearShift keep changing.
        if (Input.GetKey(KeyCode.J) || Input.GetKey(KeyCode.W)) {
            speed += acceleration * Time.fixedDeltaTime;
            if (speed >= maxSpeed) {
                speed = maxSpeed;
            }


        } else {
            // With no accelerate key, friction slows the car and speed is floored at zero, so it
            // never reverses.
            speed -= friction * Time.fixedDeltaTime;
            if (speed <= 0) {
                speed = 0;
            }
        }
        CharacterController cc = GetComponent<CharacterController>();
        // Scaling by fixedDeltaTime turns speed into units per second along the car's current
        // facing.
        cc.Move(gameObject.transform.forward * speed * Time.fixedDeltaTime);
    }

    private void updateCornerRotation() {
        // Both checks skip the auto-turn on a straight, where resetCorner has zeroed angle and
        // arc.
        if (cornerArcLength < 0 || cornerArcLength > 0) {
            if (cornerDegree < 0 || cornerDegree > 0) {
                float turnSpeed = Time.deltaTime * speed;
                // Degrees this frame = cornerDegree × distance this frame / arcLength, so the full
                // angle is swept after travelling the arc; for example, 90° over 15.71 at speed 30
                // and a 0.02 s frame gives 0.6/15.71×90 ≈ 3.44°. At speed 0, the divisor is
                // infinite and the rotation is 0.
                float cornerRotateSpeed = cornerDegree / (cornerArcLength / turnSpeed);

                transform.Rotate(Vector3.up * cornerRotateSpeed);
            }
        }
    }
    private void updatePlayerRotation() {
        if(rotatePorS) {
            if (Input.GetKeyDown(KeyCode.A)) {
                this.transform.Rotate(Vector3.up * -rotateDegreeP);
            }
            if (Input.GetKeyDown(KeyCode.D)) {
                this.transform.Rotate(Vector3.up * rotateDegreeP);
            }
        }
        else {
            if (Input.GetKey(KeyCode.A)) {
                this.transform.Rotate(Vector3.up * -rotateDegreeS * Time.deltaTime);
            }
            if (Input.GetKey(KeyCode.D)) {
                this.transform.Rotate(Vector3.up * rotateDegreeS * Time.deltaTime);
            }
        }
    }
    private void Prepare() {
        currentState = PlayerState.ready;
    }

    private void gearShift() {
        string text = string.Empty;
        // Low gear allows a faster turn (70°/s) but a lower cap (30); high gear allows 50°/s and
        // 60.
        if (!maxGear) {
            rotateDegreeS = 70;
            maxSpeed = 30;
            text = "Low";
        }
        else if (maxGear) {
            rotateDegreeS = 50;
            maxSpeed = 60;
            text = "High";
        }
        gear.text = "Gear:" + text;
    }

    void OnTriggerEnter(Collider other) {
        // The first Finish crossing only starts the lap (ready to straight); the next crossing
        // from straight or turn ends it.
        if (other.tag == "Finish") {
            switch (currentState) {
                case PlayerState.ready: currentState = PlayerState.straight; break;
                case PlayerState.straight: currentState = PlayerState.finish; break;
                case PlayerState.turn: currentState = PlayerState.finish; break;
                default: break;
            }
        }
        if(other.tag == "TurnStart") {
            // Copies the trigger's precomputed angle and arc so that updateCornerRotation can
            // steer the car through this corner.
            setCorner(other.GetComponent<TurnTriggerController>().degree, other.GetComponent<TurnTriggerController>().arcLength);
            currentState = PlayerState.turn;
        }
        if(other.tag == "StraightStart") {
            resetCorner();
            currentState = PlayerState.straight;
        }
    }

    private void updateOrangeRaycast() {
        // Casts from 2 units above the car straight down for 10 units, so it reads the surface
        // under the car.
        Ray ray = new Ray(transform.position + (Vector3.up * 2), Vector3.down);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 10) && hit.transform.tag == "Orange") {
            // On an Orange-tagged surface the cap drops to 15 regardless of gear; otherwise it
            // returns to the gear's cap.
            maxSpeed = 15;
        }
        else {
            if (maxGear) {
                maxSpeed = 60;
            }
            else if (!maxGear) {
                maxSpeed = 30;
            }
            else {
                maxSpeed = 30;
            }
        }
    }

    float scoreTimer = 0;
    /// <summary>
    /// Adds one point for each full second spent in ready, straight or turn; the timer resets to 0,
    /// so any overshoot past 1 s is discarded.
    /// </summary>
    private void updateScore() {
        scoreTimer += Time.deltaTime;
        if (scoreTimer >= 1f) {
            scoreTimer = 0;
            ++playerScore;
        }
    }
    
    
    public void OnCollisionEnter(Collision collision) {
        
        if (collision.collider.tag == "Grass") {
            print("Grass");
        }
    }
    public void updateUI() {
        // Integer division drops partial seconds: 12,345 ms elapsed gives 12, so 78 seconds
        // remain.
        long remainingTime = 90 - (timer.ElapsedMilliseconds / 1000);
        if (remainingTime <= 0) {
            currentState = PlayerState.finish;
        }
        time.text = string.Empty + remainingTime;
        // Shows elapsed time in hundredths of a second, such as 1234 for 12,345 ms.
        lapTime.text = string.Empty + timer.ElapsedMilliseconds / 10;

        highScore.text = string.Empty;
        score.text = string.Empty;
    }

    public void Save() {
        // The high-score list lives in the platform's persistent data folder, so it survives
        // between runs.
        string filePath = Application.persistentDataPath + "/localHighscore.dat";
        print(filePath);
        if (System.IO.File.Exists(filePath)) {
            print("Loading the File");
            System.IO.FileStream openFile = System.IO.File.Open(filePath, System.IO.FileMode.Open);
            List<HighScoreData> loadScores;
            try {
                // The read stream is closed in finally even if reading throws, before the file is
                // reopened for writing.
                loadScores = HighScoreData.ReadList(openFile);
            }
            finally {
                openFile.Close();
            }

            loadScores.Add(new HighScoreData(playerName, playerScore));

            // File.Create truncates the existing file, and the whole list, including the new
            // entry, is written back.
            openFile = System.IO.File.Create(filePath);
            HighScoreData.WriteList(openFile, loadScores);
            openFile.Close();
        }
        else {
            // With no file yet, a new list holding only this run's entry is created.
            System.IO.FileStream createFile = System.IO.File.Create(filePath);

            List<HighScoreData> newScores = new List<HighScoreData>();
            newScores.Add(new HighScoreData(playerName, playerScore));

            HighScoreData.WriteList(createFile, newScores);
            createFile.Close();
        }
    }
    /// <summary>
    /// Reads the same file and only prints how many entries it holds.
    /// </summary>
    public void Load() {
        string filePath = Application.persistentDataPath + "/localHighscore.dat";
        if (System.IO.File.Exists(filePath)) {
            System.IO.FileStream openFile = System.IO.File.Open(filePath, System.IO.FileMode.Open);
            try {
                List<HighScoreData> loadScores = HighScoreData.ReadList(openFile);
                print(loadScores.Count);
            }
            finally {
                openFile.Close();
            }
        }
    }


    //Corner 관련
    public void resetCorner() {
        // A zero angle and zero arc turn off corner auto-rotation.
        cornerDegree = 0;
        cornerArcLength = 0;
    }
    public void setCorner(float degree, float arcLength) {
        cornerDegree = degree;
        cornerArcLength = arcLength;
    }

    #region 상태 관리
    /// <summary>
    /// Order of play: prepare, then ready until the start line, straight or turn while racing, then
    /// finish.
    /// </summary>
    private enum PlayerState {
        prepare,
        ready,
        straight,
        turn,
        finish,
    }
    PlayerState currentState;
    #endregion

    #region 점수 관리
    int playerScore = 0;
    /// <summary>
    /// Set to a fixed name in Start and saved with each score entry.
    /// </summary>
    string playerName = string.Empty;
    #endregion

}
