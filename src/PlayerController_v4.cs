/*
 * Runs a lap-based car with a prepare → ready → straight/turn → finish state machine, driven by
 * Finish, TurnStart and StraightStart triggers. Update handles input, scoring, gear and sideline
 * caps, corner auto-rotation, and UI output through CanvasUIController. FixedUpdate changes speed,
 * moves the CharacterController and shapes engine and music audio. The timer starts on the first
 * Update. When it runs out or the finish line is crossed, player control ends and the car slides
 * to a stop under end friction. The score then goes into PlayerStats and FinishScene is loaded.
 */
using System.IO;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerController_v4 : MonoBehaviour {
    [SerializeField] private float acceleration = 0f;
    [SerializeField] private float normalFriction = 0f;
    [SerializeField] private float gearShiftFriction = 0f;
    [SerializeField] private float endSlideFriction = 0f;
    // 3 friction... 기어 변속 -> 차량 튀어나감
    //                일반 상태에서의 마찰력
    //                게임 이후 차량 멈추는 시간
    private float speed = 0f;
    /// <summary>
    /// The live speed cap that fixUpdateAccel enforces; it is set from gear or sideline values
    /// through changeMaxSpeed.
    /// </summary>
    private float currentMaxSpeed;
    private float rotateDegree;
    /// <summary>
    /// Fixed at highGearMaxSpeed in Start and used only as the divisor that normalises speed for
    /// scoring, audio and corner scaling.
    /// </summary>
    private float maxSpeed;



    /// <summary>
    /// Length of the countdown in seconds.
    /// </summary>
    [SerializeField] private int maxLapTime = 90;
    Stopwatch timer = null;

    [SerializeField] private float lowGearRotateDegree;
    [SerializeField] private float lowGearMaxSpeed;
    [SerializeField] private float highGearRotateDegree;
    [SerializeField] private float highGearMaxSpeed;
    [SerializeField] private float sidelineRotateDegree;
    [SerializeField] private float sidelineMaxSpeed;

    [SerializeField] CanvasUIController canvasUI = null;


    float cornerDegree;
    float cornerArcLength;



    /// <summary>
    /// Loaded in Awake from the first entry of the high-score file, or 0 when no file exists.
    /// </summary>
    private int highScore;
    private int playerScore;


    [SerializeField] Sprite ui_sprite1 = null;
    [SerializeField] Sprite ui_sprite2 = null;
    [SerializeField] Image ui_gear = null;


    [SerializeField] AudioClip clipMusic = null;
    [SerializeField] AudioClip clipEngine = null;
    AudioSource audioMusic;
    AudioSource audioEngine;



    enum GearState { low, high }
    private GearState currentGear;
    private enum PlayerState {
        prepare,
        ready,
        straight,
        turn,
        finish,
        broken,
        recover
    }
    PlayerState currentState;
    


    float scoreTimer = 0f;


    private void Awake() {
        // Both sources are created in Awake so that Start can play them; music is quieter at 0.6
        // volume.
        audioMusic = AddAudio(clipMusic, true, true, 0.6f);
        audioEngine = AddAudio(clipEngine, true, false, 1f);
        // Loads the high score before the first UI update shows it.
        Load();
    }

    void Start() {
        currentState = PlayerState.prepare;

        resetCorner();
        // currentGear is still its default, low, so the car starts with low-gear turning and cap
        // and sprite1.
        updateGear();


        // Created but not started; updatePrepareState starts it on the first Update, so the
        // countdown begins there.
        timer = new Stopwatch();
        maxSpeed = highGearMaxSpeed;

        audioMusic.Play();
        audioEngine.Play();
        fixUpdateSound();
    }




    void Update() {
        if (Input.GetKeyDown(KeyCode.T)) {// 임시로 게임 끝내기 
            currentState = PlayerState.finish;
        }

        switch (currentState) {
            case PlayerState.prepare: updatePrepareState(); break;
            // checkChangeGear only flips currentGear, and updateRoadRaycast then applies that
            // gear's values through updateGear in the same frame.
            case PlayerState.ready: case PlayerState.straight: updateScore(); updatePlayerRotation(); checkChangeGear(); updateRoadRaycast(); break;
            case PlayerState.turn: updateScore(); updatePlayerRotation(); checkChangeGear(); updateRoadRaycast(); updateCornerRotation(); break;
            case PlayerState.finish: break;
            case PlayerState.broken: break;
            case PlayerState.recover: break;
            default: break;
        }

        // Runs after the dispatch in every state, so the countdown can switch to finish even
        // outside the racing states.
        updateUI();
    }




    private void updatePrepareState() {
        currentState = PlayerState.ready;
        timer.Start();
    }



    /// <summary>
    /// Called every racing frame from updateRoadRaycast, so gear values and the gear sprite are
    /// reapplied whenever the car is off the sideline.
    /// </summary>
    private void updateGear() {

        switch (currentGear) {
            case GearState.low:
                changeRotateAndSpeed(lowGearRotateDegree, lowGearMaxSpeed);
                ui_gear.sprite = ui_sprite1;
                break;
            case GearState.high:
                changeRotateAndSpeed(highGearRotateDegree, highGearMaxSpeed);
                ui_gear.sprite = ui_sprite2;

                break;
            default: break;
        }
    }


    private void updateScore() {
        // Points build up in proportion to speed / maxSpeed, so a stopped car earns none. At most
        // one point is added per frame; the leftover after subtracting 0.01 carries over to later
        // frames.
        scoreTimer += Time.deltaTime * speed / maxSpeed;
        if (scoreTimer >= 0.01f) {
            scoreTimer -= 0.01f;
            ++playerScore;
        }
    }
    private void updateUI() {

        // Whole seconds left; at or below zero the state becomes finish.
        long remainingTime = maxLapTime - (timer.ElapsedMilliseconds / 1000);

        if (remainingTime <= 0) {
            currentState = PlayerState.finish;
        }
        canvasUI.updateTime(string.Empty + remainingTime);

        long seconds = (timer.ElapsedMilliseconds / 1000);
        // Centiseconds from the millisecond remainder: 12,050 ms gives 50/10 = 5.
        string msec = (timer.ElapsedMilliseconds % 1000 / 10).ToString();

        {
            // Left-pads the centiseconds to two digits, so 5 becomes "05" and the label reads
            // 12'05.
            int length = 2 - msec.Length;
            for (int i = 0; i < length; i++) {
                msec = "0" + msec;
            }
        }

        canvasUI.updateLapTime(seconds.ToString() + '\'' + msec);

        canvasUI.updateSpeed(speed.ToString());
        // Shows the saved high score until the current run passes it.
        canvasUI.updateHighScore(Mathf.Max(playerScore, highScore).ToString());
        canvasUI.updateScore(playerScore.ToString());

    }




    private void updateCornerRotation() {
        if (cornerArcLength < 0 || cornerArcLength > 0) {
            if (cornerDegree < 0 || cornerDegree > 0) {
                float turnSpeed = Time.deltaTime * speed;
                // Sweeps the scaled corner angle over the arc length: degrees per frame =
                // cornerDegree × (speed × deltaTime) / cornerArcLength. At speed 0 the divisor is
                // infinite, which gives no rotation.
                float cornerRotateSpeed = cornerDegree / (cornerArcLength / turnSpeed);

                transform.Rotate(Vector3.up * cornerRotateSpeed);
            }
        }
    }
    private void updatePlayerRotation() {

        if (Input.GetKey(KeyCode.A)) {
            this.transform.Rotate(Vector3.up * -rotateDegree * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.D)) {
            this.transform.Rotate(Vector3.up * rotateDegree * Time.deltaTime);
        }
    }
    /// <summary>
    /// Casts from 2 units above the car down for 10 units. An Orange-tagged surface below applies
    /// the sideline turn rate and cap; any other surface restores the current gear's values.
    /// </summary>
    private void updateRoadRaycast() {

        Ray ray = new Ray(transform.position + (Vector3.up * 2), Vector3.down);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 10) && hit.transform.tag == "Orange") {
            changeRotateAndSpeed(sidelineRotateDegree, sidelineMaxSpeed);
        }
        else {
            updateGear();
        }
    }


    private void FixedUpdate() {
        switch(currentState) {
            case PlayerState.prepare:break;
            case PlayerState.ready:case PlayerState.straight:
                // During racing, engine sound follows speed and acceleration stays under player
                // control.
                fixUpdateSound();fixUpdateAccel(true);break;
            case PlayerState.turn: fixUpdateSound(); fixUpdateAccel(true); break;
            case PlayerState.finish:
                // Freezes the lap time shown, and the car coasts under endSlideFriction.
                timer.Stop();
                fixUpdateAccel(false);
                fixUpdateFadeoutMusic();

                // The save and scene change wait until the slide has brought speed to zero.
                if (speed <= 0) {
                    Save();
                    SceneManager.LoadScene("FinishScene");
                }
                break;
        }







    }

    private void fixUpdateFadeoutMusic() {
        // Music and engine fade in proportion to the remaining speed while the car slides to a
        // stop.
        audioMusic.volume = speed / maxSpeed * 0.4f;

        audioEngine.pitch = 0.75f + (speed / maxSpeed) * 0.5f;
        audioEngine.volume = (speed / maxSpeed) * 0.2f;
    }




    private void fixUpdateSound() {

        // Pitch runs from 0.75 at rest to 1.25 at maxSpeed; at 1 or above, a random drop of up to
        // 0.05 adds jitter.
        audioEngine.pitch = 0.75f + (speed / maxSpeed) * 0.5f;
        if (audioEngine.pitch >= 1) {
            audioEngine.pitch -= Random.Range(0f, 0.05f);
        }

        // The 0.01 floor keeps the engine faintly audible when stopped.
        audioEngine.volume = 0.01f + (speed / maxSpeed) * 0.2f;

    }

    private void fixUpdateAccel(bool playerControl) {
        if (playerControl) {
            if (Input.GetKey(KeyCode.J) || Input.GetKey(KeyCode.W)) {
                speed += acceleration * Time.fixedDeltaTime;
                // Above the cap, for example after shifting from high to low, each held-throttle
                // step adds acceleration and removes gearShiftFriction, so speed eases down but
                // never below currentMaxSpeed. With acceleration 10, gearShiftFriction 40 and a
                // step of 0.02, that is -0.6 per step.
                if (speed >= currentMaxSpeed) {
                    speed -= gearShiftFriction * Time.fixedDeltaTime;
                    if (speed <= currentMaxSpeed) {
                        speed = currentMaxSpeed;
                    }
                }
            }
            else {
                // Without throttle, normal friction slows the car to a floor of zero.
                speed -= normalFriction * Time.fixedDeltaTime;
                if (speed <= 0) {
                    speed = 0;
                }
            }
        }
        else {
            // After finish, input is ignored and only endSlideFriction acts.
            speed -= endSlideFriction * Time.fixedDeltaTime;
            if (speed <= 0) {
                speed = 0;
            }
        }



        CharacterController cc = GetComponent<CharacterController>();
        cc.Move(gameObject.transform.forward * speed * Time.fixedDeltaTime);

    }




    private void changeRotateAndSpeed(float newRotateDegree, float newMaxSpeed) {
        changeRotateDegree(newRotateDegree);
        changeMaxSpeed(newMaxSpeed);
    }
    private void changeRotateDegree(float newRotateDegree) {
        rotateDegree = newRotateDegree;
    }
    private void changeMaxSpeed(float newMaxSpeed) {
        currentMaxSpeed = newMaxSpeed;
    }


    private void checkChangeGear() {
        // E or L toggles between the two gears; the new values take effect when updateGear next
        // runs.
        if (Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.L)) {
            switch (currentGear) {
                case GearState.low: currentGear = GearState.high; break;
                case GearState.high: currentGear = GearState.low; break;
                default: break;
            }
        }
    }




    void OnTriggerEnter(Collider other) {
        if (other.tag == "Finish") {
            switch (currentState) {
                // The first Finish crossing starts the lap; the next one from straight or turn
                // ends it.
                case PlayerState.ready: currentState = PlayerState.straight; break;
                case PlayerState.straight: currentState = PlayerState.finish; break;
                case PlayerState.turn: currentState = PlayerState.finish; break;
                default: break;
            }
        }
        if (other.tag == "TurnStart") {
            TurnTriggerController ttc = other.GetComponent<TurnTriggerController>();
            float baseRatio = 0.1f;
            // Slower entry gives more auto-steer: speed/maxSpeed 0.5 gives 0.1 + 1.2 × 0.5 = 0.7,
            // a stop gives 1.3, which is clamped to 1, and full speed gives 0.1.
            float speedRatio = baseRatio + 1.2f * (1f - speed / maxSpeed);

            speedRatio = Mathf.Clamp(speedRatio, 0f, 1f);

            // The trigger's geometric angle is scaled by its supportRatio and by the entry-speed
            // ratio; the arc length stays unscaled.
            setCorner(ttc.degree * ttc.supportRatio * speedRatio, ttc.arcLength);
            currentState = PlayerState.turn;
        }
        if (other.tag == "StraightStart") {
            resetCorner();
            currentState = PlayerState.straight;
        }

        if (other.tag == "Ring") {
            // Ring triggers light up on entry and go dark again in OnTriggerExit.
            other.GetComponent<RingLightEffect>().lightUp();
        }
    }

    void OnTriggerExit(Collider other) {
        if (other.tag == "Ring") {
            other.GetComponent<RingLightEffect>().lightDown();

        }
    }

    private void Save() {
        // The only thing passed on is the score, held in the static PlayerStats.Score, before
        // FinishScene loads.
        PlayerStats.Score = playerScore;
    }
    private void Load() {
        string filePath = Application.persistentDataPath + "/localHighscore.dat";
        if (File.Exists(filePath)) {
            FileStream openFile = File.Open(filePath, FileMode.Open);
            try {
                System.Collections.Generic.List<HighScoreData> loadScores = HighScoreData.ReadList(openFile);
                // Takes the score of the file's first entry as the high score.
                highScore = loadScores[0].score;
            }
            finally {
                openFile.Close();
            }
        }
        else {
            highScore = 0;
        }
    }





    /// <summary>
    /// Adds a new AudioSource to this GameObject on each call and sets its clip, looping,
    /// play-on-awake and volume.
    /// </summary>
    AudioSource AddAudio(AudioClip clip, bool loop, bool playAwake, float vol) {
        AudioSource newAudio = gameObject.AddComponent<AudioSource>();
        newAudio.clip = clip;
        newAudio.loop = loop;
        newAudio.playOnAwake = playAwake;
        newAudio.volume = vol;
        return newAudio;
    }
    void playSound(AudioSource a) {
        if (!a.isPlaying) {
            a.Play();
        }
    }
    void stopSound(AudioSource a) {
        if (a.isPlaying) {
            a.Stop();
        }
    }
    float getAudioRemainingTime(AudioSource a) {
        // Seconds left until the end of the clip.
        return (a.clip.length - a.time);
    }
    void setAudioTime(AudioSource a, float newTime) {
        // Times at or past the clip's length are ignored.
        if (newTime < a.clip.length) {
            a.time = newTime;
        }
    }




    #region Corner 관련
    /// <summary>
    /// Zeroes both values, which turns off updateCornerRotation until the next setCorner.
    /// </summary>
    public void resetCorner() {
        cornerDegree = 0;
        cornerArcLength = 0;
    }
    public void setCorner(float degree, float arcLength) {
        cornerDegree = degree;
        cornerArcLength = arcLength;
    }
    #endregion
}
