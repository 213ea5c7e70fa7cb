/*
 * Drives the player car through a race: a start countdown, driving in two gears, cornering along
 * arcs set by triggers, crashes that hand control to a shattered copy, recovery, and the end of
 * the lap. Update runs the per-frame state machine on currentState, covering steering, gear, road
 * surface, score and UI. FixedUpdate changes speed and moves the CharacterController in physics
 * steps. Trigger contacts switch states: Finish, TurnStart, StraightStart, Enemy and Sign. On a
 * crash the object spawns the shattered car, stores the music position and deactivates itself;
 * when it is reactivated, OnEnable restores the music and enters recover. Score, deaths, lap time
 * and level go out through the static PlayerStats before a scene load.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;

public class PlayerController_v7 : MonoBehaviour {
    /// <summary>
    /// Toggled by E or L; updateGear maps each gear to its own turn rate, top speed and gear icon.
    /// </summary>
    private enum GearState { low, high }
    private enum CountDownState { prepare, three, two, one }
    /// <summary>
    /// prepare runs the countdown, ready lasts until the first Finish contact, straight and turn
    /// are driving, finish ends the lap, broken is the crash frame and recover fades back in after
    /// reactivation.
    /// </summary>
    private enum PlayerState{ prepare, ready, straight, turn, finish, broken, recover}
    // Variables
    [SerializeField]
    private CameraController_v2 cameraController;
    [SerializeField]
    private GameObject shatteredCar;
    // Holders
    private float bgmTime;
    private GameObject shattered;
    /// <summary>
    /// Seconds elapsed in recover; fixUpdateAccel also reads it as the progress of the broken-state
    /// slowdown.
    /// </summary>
    private float lightFadeTimer;
    /// <summary>
    /// Speed captured when finishing or crashing; it is the reference the music fade divides by and
    /// the start of the broken slowdown.
    /// </summary>
    private float speedHolder;

    // Initializers
    [SerializeField]
    private float breakTime;
    [SerializeField]
    private float recoverTime;
    // Controls
    [SerializeField]
    private float acceleration;
    [SerializeField]
    private float normalFriction;
    [SerializeField]
    private float gearShiftFriction;
    [SerializeField]
    private float endSlideFriction;
    /// <summary>
    /// Forward speed in units per second, passed to CharacterController.Move each FixedUpdate; the
    /// friction branches keep it at or above zero.
    /// </summary>
    private float speed;
    /// <summary>
    /// Speed cap of the current gear or the sideline; accelerating past it applies
    /// gearShiftFriction.
    /// </summary>
    private float currentMaxSpeed;
    private float rotateDegree;
    // Timer
    [SerializeField]
    private int maxLapTime = 90;
    /// <summary>
    /// Set to highGearMaxSpeed in Start and used only as a divisor for score rate, engine sound and
    /// the corner ratio, never as a cap.
    /// </summary>
    private float maxSpeed;
    /// <summary>
    /// Lap stopwatch, started when the countdown ends and stopped in finish; its elapsed time feeds
    /// the UI and PlayerStats.LapTime.
    /// </summary>
    private Stopwatch timer;
    // State
    private float countDownTimer;
    private CountDownState currentCountDownState;
    [SerializeField]
    private float lowGearRotateDegree;
    [SerializeField]
    private float lowGearMaxSpeed;
    [SerializeField]
    private float highGearRotateDegree;
    [SerializeField]
    private float highGearMaxSpeed;
    [SerializeField]
    private float sidelineRotateDegree;
    [SerializeField]
    private float sidelineMaxSpeed;
    // UI
    [SerializeField]
    private CanvasUIController canvasUI;
    /// <summary>
    /// Yaw spread over a corner, set from a TurnStart trigger and cleared by resetCorner.
    /// </summary>
    private float cornerDegree;
    /// <summary>
    /// Distance over which cornerDegree is spread; zero disables corner rotation.
    /// </summary>
    private float cornerArcLength;
    /// <summary>
    /// Read from the saved list in Load; the UI shows the larger of this and playerScore.
    /// </summary>
    private int highScore;
    /// <summary>
    /// Starts from PlayerStats.Score so points carry across scenes, and Save writes it back.
    /// </summary>
    private int playerScore;
    private int playerDeath;
    [SerializeField]
    private Sprite ui_sprite1;
    [SerializeField]
    private Sprite ui_sprite2;
    [SerializeField]
    private Image ui_gear;
    [SerializeField]
    private Text qualifiedText;
    [SerializeField]
    private Text boostTipText;
    // State
    private GearState currentGear;
    private PlayerState currentState;
    //Counters
    private float scoreTimer;

    // Audio
    // Source file
    [SerializeField]
    private AudioClip clipMusic;
    [SerializeField]
    private AudioClip clipEngine;
    [SerializeField]
    private GameObject startRing;
    [SerializeField]
    private AudioClip clipPrepare1;
    [SerializeField]
    private AudioClip clipPrepare2;
    [SerializeField]
    private AudioClip clipPrepare3;
    [SerializeField]
    private AudioClip clipPrepare4;
    [SerializeField]
    private AudioClip clipPrepare5;
    [SerializeField]
    private AudioClip clipCountDown;
    // Output
    private AudioSource audioMusic;
    private AudioSource audioEngine;
    private AudioSource audioPrepare;
    private AudioSource audioCountDown;
    // Awake
    private void Awake() {
        playerDeath = 0;
        playerScore = PlayerStats.Score;
        // Each call adds its own AudioSource; music and engine loop, while the countdown and voice
        // clips play once.
        audioMusic = AddAudio(clipMusic, true, true, 0.6f);
        audioEngine = AddAudio(clipEngine, true, false, 1.0f);
        audioCountDown = AddAudio(clipCountDown, false, false, 1.0f);
        // With int arguments Random.Range excludes the upper bound, so voice is 1 to 5 and picks
        // one of the five prepare clips below.
        int voice = Random.Range(1, 6);

        qualifiedText.text = string.Empty;
        boostTipText.text = string.Empty;

        switch (voice) {
            case 1:
                audioPrepare = AddAudio(clipPrepare1, false, false, 1.0f);
                break;
            case 2:
                audioPrepare = AddAudio(clipPrepare2, false, false, 1.0f);
                break;
            case 3:
                audioPrepare = AddAudio(clipPrepare3, false, false, 1.0f);
                break;
            case 4:
                audioPrepare = AddAudio(clipPrepare4, false, false, 1.0f);
                break;
            case 5:
                audioPrepare = AddAudio(clipPrepare5, false, false, 1.0f);
                break;
        }
        // Loads the high score before the first frame so updateUI can show it from the start.
        Load();
	}

    // Use this for initialization
    void Start () {
        currentState = PlayerState.prepare;
        resetCorner();
        // Sets rotateDegree and currentMaxSpeed for the starting gear, which is low because that
        // is the enum's default value.
        updateGear();
        currentCountDownState = CountDownState.prepare;
        timer = new Stopwatch();
        maxSpeed = highGearMaxSpeed;
        // The engine plays through the countdown; with speed zero, fixUpdateSound sets its pitch
        // to 0.75 and its volume to 0.05.
        audioEngine.Play();
        fixUpdateSound();
    }

    // Update is called once per frame
    void Update() {
        if (Input.GetKeyDown(KeyCode.T)) {
            currentState = PlayerState.finish; // Hack state
        }

        // ready and straight share the same handling, and turn adds corner rotation; finish does
        // nothing here because FixedUpdate runs the slide-out.
        switch (currentState) {
            case PlayerState.prepare:
                updatePrepareState();
                break;
            case PlayerState.ready:
            case PlayerState.straight:
                updateScore();
                updatePlayerRotation();
                checkChangeGear();
                updateRoadRaycast();
                checkPlaceMarker();
                break;
            case PlayerState.turn:
                updateScore();
                updatePlayerRotation();
                checkChangeGear();
                updateRoadRaycast();
                checkPlaceMarker();
                updateCornerRotation();
                break;
            // Finished: Stop all timers
            case PlayerState.finish:
                break;
            // Spinning car and Play slow down audio: Stop all timers first
            case PlayerState.broken:
                // Lasts one frame: deactivating this object stops Update, and the shattered copy
                // takes the camera and later reactivates this object through setPlayer.
                shattered = Instantiate(shatteredCar, transform.position, Quaternion.identity);
                cameraController.setTarget(shattered);
                shattered.transform.position = transform.position;
                shattered.transform.localRotation = transform.localRotation;
                shattered.GetComponent<PlayerShatterController>().setPlayer(gameObject);
                shattered.GetComponent<PlayerShatterController>().StartShattering(speed, breakTime, cameraController);
                // Stored so OnEnable can resume the music from this point after the object is
                // reactivated.
                bgmTime = getAudioTime(audioMusic);
                gameObject.SetActive(false);

                break;
            case PlayerState.recover:
                playSound(audioEngine);
                // Reset to zero when the fade completes, so the next recovery starts from the
                // beginning.
                lightFadeTimer += Time.deltaTime;
                Light[] lights = GetComponentsInChildren<Light>();
                if (lightFadeTimer >= recoverTime) {
                    audioMusic.volume = 0.6f;
                    foreach (Light currentLight in lights) {
                        currentLight.intensity = 1.0f;
                    }
                    currentState = PlayerState.straight;
                    lightFadeTimer = 0;
                } else {
                    // Music volume rises to 0.6 and lights brighten in step with recoverTime.
                    // Reaching recoverTime sets both to full and hands control back.
                    audioMusic.volume = lightFadeTimer / recoverTime * 0.6f;
                    foreach (Light currentLight in lights) {
                        currentLight.intensity = lightFadeTimer / recoverTime;
                    }
                }
                break;
        }
        updateUI();
    }

    /// <summary>
    /// Countdown: 3 seconds of lead-in with the voice clip timed to end at the 3-second mark, then
    /// one second per ring light, after which the state becomes ready, the music starts and the lap
    /// timer runs.
    /// </summary>
    private void updatePrepareState() {
        MeshRenderer[] lightRenderer = startRing.GetComponentsInChildren<MeshRenderer>();
        Color baseColor = new Color(0.0f, 0.9586205f, 1.0f);
        // Every frame starts by turning all ring lights off, and each countdown step then re-lights
        // the ones it has reached.
        Color lightOffColor = baseColor * Mathf.LinearToGammaSpace(0.0f);
        Color lightOnColor = baseColor * Mathf.LinearToGammaSpace(1.0f);
        // materials[1] is the ring's own light; index 0 of GetComponentsInChildren is the ring's
        // own renderer, so children 1 to 3 are the three countdown lights.
        startRing.GetComponent<MeshRenderer>().materials[1].SetColor("_EmissionColor", lightOffColor);
        lightRenderer[1].material.SetColor("_EmissionColor", lightOffColor);
        lightRenderer[2].material.SetColor("_EmissionColor", lightOffColor);
        lightRenderer[3].material.SetColor("_EmissionColor", lightOffColor);

        // Visual cue: Countdown timer
        countDownTimer += Time.deltaTime;
        switch (currentCountDownState) {
            case CountDownState.prepare:
                // Starts the voice so it ends at 3 seconds: a 2.2-second clip begins at 0.8
                // seconds. playSound skips it once it is playing, and a clip longer than 3 seconds
                // starts on the first frame.
                if (countDownTimer >= 3.0f - audioPrepare.clip.length) {
                    playSound(audioPrepare);
                }
                if (countDownTimer >= 3.0f) {
                    stopSound(audioPrepare);
                    countDownTimer = 0.0f;
                    playSound(audioCountDown);
                    currentCountDownState = CountDownState.three;
                }
                break;
            case CountDownState.three:
                lightRenderer[1].material.SetColor("_EmissionColor", lightOnColor);
                if (countDownTimer >= 1.0f) {
                    // Keeps the overshoot, so at 1.02 seconds the next step begins at 0.02.
                    countDownTimer -= 1.0f;
                    currentCountDownState = CountDownState.two;
                }
                break;
            case CountDownState.two:
                lightRenderer[2].material.SetColor("_EmissionColor", lightOnColor);
                if (countDownTimer >= 1.0f) {
                    countDownTimer -= 1.0f;
                    currentCountDownState = CountDownState.one;
                }
                break;
            case CountDownState.one:
                lightRenderer[3].material.SetColor("_EmissionColor", lightOnColor);
                // All lights are set on here and stay lit, because the state leaves prepare and
                // this method is no longer called.
                if (countDownTimer >= 1.0f) {
                    lightRenderer[1].material.SetColor("_EmissionColor", lightOnColor);
                    lightRenderer[2].material.SetColor("_EmissionColor", lightOnColor);
                    lightRenderer[3].material.SetColor("_EmissionColor", lightOnColor);
                    startRing.GetComponent<MeshRenderer>().materials[1].SetColor("_EmissionColor", lightOnColor);
                    countDownTimer -= 1.0f;
                    currentState = PlayerState.ready;
                    playSound(audioMusic);
                    timer.Start();
                }
                break;
        }
    }
    
    /// <summary>
    /// Applies the gear's turn rate and cap and swaps the icon; updateRoadRaycast calls it every
    /// driving frame off the sideline, so a gear toggle takes effect in that same frame.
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
        }
    }

    /// <summary>
    /// Points scale with speed over maxSpeed: at maxSpeed one point per 0.01 seconds (100 per
    /// second), at half speed 50 per second. Only one point is added per frame, and any surplus
    /// stays in scoreTimer for later frames.
    /// </summary>
    private void updateScore() {
        scoreTimer += Time.deltaTime * (speed/maxSpeed);
        if (scoreTimer >= 0.01f) {
            scoreTimer -= 0.01f;
            playerScore += 1;
        }
    }
    
    /// <summary>
    /// Integer division truncates elapsed time to whole seconds, so with maxLapTime 90 the display
    /// reads 90 for the first second and reaches 0 at 90000 ms, which forces finish. During prepare
    /// the stopped timer shows the full time.
    /// </summary>
    private void updateUI() {
        long remainingTime = maxLapTime - timer.ElapsedMilliseconds / 1000;
        if (remainingTime <= 0 && currentState != PlayerState.finish) {
            currentState = PlayerState.finish;
            // Captured once, since the check excludes the finish state; it is the base for the
            // music fade.
            speedHolder = speed;
        }

        canvasUI.updateTime(string.Empty + remainingTime);
        string s = (timer.ElapsedMilliseconds / 1000).ToString();
        // Hundredths of a second padded to two digits: 1234 ms shows 1'23 and 1005 ms shows 1'00.
        string ms = ((timer.ElapsedMilliseconds % 1000)/10).ToString();
        for(int i = 2 - ms.Length; i > 0 ; --i) {
           ms = "0" + ms;
        }
        canvasUI.updateLapTime(s + "'"+ ms);
        canvasUI.updateSpeed(Mathf.FloorToInt(speed).ToString());
        canvasUI.updateHighScore(Mathf.Max(playerScore, highScore).ToString());
        canvasUI.updateScore(playerScore.ToString());
    }

    /// <summary>
    /// Spreads cornerDegree by distance covered: each frame turns degree times moved distance
    /// divided by arc length. For 90 degrees over 50 units at speed 25 with 0.02 s frames, 0.5
    /// units are covered and the car turns 0.9 degrees. The zero checks avoid dividing by zero.
    /// Rotation continues until StraightStart resets the corner.
    /// </summary>
    private void updateCornerRotation() {
        if (cornerArcLength < 0 || cornerArcLength > 0) {
            if (cornerDegree < 0 || cornerDegree > 0) {
                var arcLengthMoved = Time.deltaTime * speed;
                var rotationSpeed = cornerDegree / (cornerArcLength / arcLengthMoved);
                transform.Rotate(Vector3.up * rotationSpeed);
            }
        }
    }
    /// <summary>
    /// rotateDegree is degrees per second scaled by deltaTime; holding both keys cancels out.
    /// </summary>
    private void updatePlayerRotation() {
        if (Input.GetKey(KeyCode.A)) {
            transform.Rotate(Vector3.up * (-rotateDegree) * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.D)) {
            transform.Rotate(Vector3.up * rotateDegree * Time.deltaTime);
        }
    }
    private void updateRoadRaycast() {
        // Starts 2 units above the car so surfaces up to that height are still hit by the downward
        // ray.
        Ray ray = new Ray(transform.position + Vector3.up * 2.0f, Vector3.down);
        RaycastHit hit;
        // A hit tagged Orange within 10 units of a point 2 units above the car swaps in the
        // sideline turn rate and top speed. Anywhere else the current gear's values apply again.
        if (Physics.Raycast(ray, out hit, 10.0f) && hit.transform.tag == "Orange") {
            changeRotateAndSpeed(sidelineRotateDegree, sidelineMaxSpeed);
        } else {
            updateGear();
        }
    }

    /// <summary>
    /// Physics-step half of the state machine: speed and movement change here at a fixed rate,
    /// while Update handles steering and state checks.
    /// </summary>
    private void FixedUpdate() {
        // Logic: Increase and decrease speed
        switch (currentState) {
            // Reduce unnecessary update
            case PlayerState.prepare:
                break;
            // Change Velocity and is convrolled by player
            case PlayerState.ready:
            case PlayerState.straight:
                fixUpdateSound();
                fixUpdateAccel(true);
                break;
            case PlayerState.turn:
                fixUpdateSound();
                fixUpdateAccel(true);
                break;
            // Update End screen
            case PlayerState.finish:
                // Stopping on every finish step holds LapTime at the value reached when the lap
                // ended.
                timer.Stop();
                PlayerStats.LapTime = timer.ElapsedMilliseconds;
                fixUpdateAccel(false);
                fixUpdateFadeoutMusic();
                // Qualifying needs no deaths, a lap of at most 90000 ms and the first level.
                if (PlayerStats.DeathCount <= 0 && PlayerStats.LapTime <= 90000 && PlayerStats.Level < 1) {
                    qualifiedText.text = "Qualified!";
                    boostTipText.text = "Aquired One-Time\nTurbo Boost (Q)";
                }
                // Once the car has slid to a stop, the score is saved and the next scene is
                // chosen.
                if (speed <= 0) {
                    Save();
                    print(PlayerStats.DeathCount);
                    print(PlayerStats.LapTime);
                    print(PlayerStats.Level);
                    if (PlayerStats.DeathCount <= 0 && PlayerStats.LapTime <= 90000 && PlayerStats.Level < 1) {
                        SceneManager.LoadScene(PlayerStats.LevelTwoSceneName);
                        // LoadScene does not switch scenes at once, so this assignment still runs
                        // first.
                        PlayerStats.Level = 1;
                    } else {
                        SceneManager.LoadScene(PlayerStats.FinishSceneName);
                    }
                    // Later steps before the scene opens would see Level changed and load another.
                    enabled = false;
                }
                break;
            // Update End screen
            case PlayerState.broken:
                // Slows the car along the broken branch of fixUpdateAccel and fades the music
                // against speedHolder.
                fixUpdateAccel(false);
                fixUpdateFadeoutMusic();
                break;
        }
    }
    // Lowpass effect
    private void fixUpdateFadeoutMusic() {
        audioMusic.volume = (speed / speedHolder) * 0.6f;
        audioEngine.pitch = 0.75f + (speed / maxSpeed) * 0.5f;
        audioEngine.volume = (speed / maxSpeed) * 0.2f;
    }
    /// <summary>
    /// Pitch rises from 0.75 at rest to 1.25 at maxSpeed; from half speed on, where pitch reaches
    /// 1.0, a random drop of up to 0.05 roughens the sound. Volume goes from 0.05 to 0.35.
    /// </summary>
    private void fixUpdateSound() {
        if (maxSpeed > 0.0f) {
            audioEngine.pitch = 0.75f + (speed / maxSpeed) * 0.5f;
        }
        if (audioEngine.pitch >= 1.0f) {
            audioEngine.pitch -= Random.Range(0.0f, 0.05f);
        }
        audioEngine.volume = 0.05f + (speed / maxSpeed) * 0.3f;
    }

    /// <summary>
    /// Computes the new speed, then moves the CharacterController by speed times fixedDeltaTime;
    /// finish and broken pass false.
    /// </summary>
    private void fixUpdateAccel(bool playerControl) {
        if (playerControl) {
            if (Input.GetKey(KeyCode.J) || Input.GetKey(KeyCode.W)) {
                // Above the cap the net change is acceleration minus gearShiftFriction, and the
                // clamp stops it falling below the cap, so after a shift to low gear the car slows
                // down to the lower cap.
                speed += acceleration * Time.fixedDeltaTime;
                // Slow down when shifting gear
                if (speed >= currentMaxSpeed) {
                    speed -= gearShiftFriction * Time.fixedDeltaTime;
                    // Catch speed for when one gear is slower than another
                    if (speed <= currentMaxSpeed) {
                        speed = currentMaxSpeed;
                    }
                }
            } else {
                // Coasting loses normalFriction per second and stops at zero.
                speed -= normalFriction * Time.fixedDeltaTime;
                if (speed <= 0) {
                    speed = 0;
                }
            }
        } else {
            if (currentState == PlayerState.broken) {
                // Falls linearly from speedHolder to zero over breakTime as lightFadeTimer grows;
                // Lerp clamps the fraction to 0 to 1.
                speed = Mathf.Lerp(speedHolder, 0.0f, (lightFadeTimer / breakTime));
            } else {
                speed -= endSlideFriction * Time.fixedDeltaTime;
                if (speed <= 0) {
                    speed = 0;
                }
            }
        }
        // Acceleration is also need for CharacterController to work
        CharacterController controller = gameObject.GetComponent<CharacterController>();
        controller.Move(gameObject.transform.forward * speed * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Gear and sideline values both pass through here, so the last call in a frame sets the live
    /// steering rate and cap.
    /// </summary>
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

    private void checkPlaceMarker() {
        // For Straight road
        if (Input.GetKeyDown(KeyCode.I)) {
            GameObject g = new GameObject();
            g.transform.position = transform.position;
            g.name = "Marker";
            print(transform.position);
        }
    }

    /// <summary>
    /// Only flips the gear; updateGear in updateRoadRaycast applies the new rate and cap later in
    /// the same frame.
    /// </summary>
    private void checkChangeGear() {
        if (Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.L)) {
            switch (currentGear) {
                case GearState.low:
                    currentGear = GearState.high;
                    break;
                case GearState.high:
                    currentGear = GearState.low;
                    break;
            }
        }
    }

    /// <summary>
    /// Each tag check is separate, so every contact is tested against all of them.
    /// </summary>
    private void OnTriggerEnter(Collider other) {
        // Obstacle and finish
        if (other.tag == "Enemy") {
            // Counts a death, keeps the speed for the slowdown, enters broken so the next Update
            // spawns the shattered car, and shatters the other vehicle.
            PlayerStats.DeathCount += 1;
            speedHolder = speed;
            currentState = PlayerState.broken;
            other.GetComponent<AiController>().Shatter();

        }
        // The first crossing from ready starts the lap, and a later crossing while driving ends
        // it; other states ignore it.
        if (other.tag == "Finish") {
            switch (currentState) {
                case PlayerState.ready:
                    currentState = PlayerState.straight;
                    break;
                case PlayerState.straight:
                case PlayerState.turn:
                    currentState = PlayerState.finish;
                    speedHolder = speed;
                    break;
            }
        }

        // Cornering
        if (other.tag == "TurnStart") {
            TurnTriggerController ttc = other.GetComponent<TurnTriggerController>();
            float base_ratio = 0.1f;
            // Slower entry turns a larger share of the corner: 0.1 + 1.2 times (1 -
            // speed/maxSpeed), clamped to 0 to 1. At maxSpeed this is 0.1, at 40% it is 0.82, and
            // at 25% or below it reaches 1. The trigger's degree and supportRatio scale it
            // further.
            float speed_ratio = (base_ratio + (1 - (speed / maxSpeed)) * 1.2f);
            speed_ratio = Mathf.Clamp(speed_ratio, 0.0f, 1.0f);
            setCorner(ttc.degree * ttc.supportRatio * speed_ratio, ttc.arcLength);
            currentState = PlayerState.turn;
        }
        if (other.tag == "StraightStart") {
            resetCorner();
            currentState = PlayerState.straight;
        }

        // Misc
        if (other.tag == "Ring") {
            // The ring lights only at 80% or more of low-gear top speed; OnTriggerExit turns it
            // off again.
            if (speed >= lowGearMaxSpeed * 0.8) {
                other.GetComponent<RingLightEffect>().lightUp();
            }
        }
        // Handled like Enemy, but the sign is hidden instead of shattered.
        if (other.tag == "Sign") {
            PlayerStats.DeathCount += 1;
            print(PlayerStats.DeathCount);
            speedHolder = speed;
            currentState = PlayerState.broken;
            other.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Runs on first activation too, where Start then replaces recover with prepare. After a crash
    /// it resumes the music unless the saved time is past the clip length, and it hands off to the
    /// recover fade in Update.
    /// </summary>
    private void OnEnable() {
        setAudioTime(audioMusic, bgmTime);
        speed = 0;
        updateGear();
        fixUpdateSound();
        currentState = PlayerState.recover;
    }

    private void OnTriggerExit(Collider other) {
        if (other.tag == "Ring") {
            other.GetComponent<RingLightEffect>().lightDown();
        }
    }

    /// <summary>
    /// Passes only the score to PlayerStats for the next scene.
    /// </summary>
    private void Save() {
        PlayerStats.Score = playerScore;
    }
    /// <summary>
    /// Reads the high score list from the persistent data folder, or uses 0 when there is no file;
    /// finally closes the file even if reading throws.
    /// </summary>
    private void Load() {
        string path = Application.persistentDataPath + "/localHighscore.dat";
        if (File.Exists(path)) {
            FileStream file = File.Open(path, FileMode.Open);
            try {
                List<HighScoreData> hsList = HighScoreData.ReadList(file);
                // The first entry in the stored list is read as the high score.
                highScore = hsList[0].score;
            } finally {
                file.Close();
            }
        } else {
            highScore = 0;
        }
    }

    /// <summary>
    /// Each call adds a new AudioSource component, so every clip has its own source and can play
    /// alongside the others.
    /// </summary>
    private AudioSource AddAudio(AudioClip clip, bool loop, bool playAwake, float vol) {
        AudioSource newAudio = gameObject.AddComponent<AudioSource>();
        newAudio.clip = clip;
        newAudio.loop = loop;
        newAudio.playOnAwake = playAwake;
        newAudio.volume = vol;
        return newAudio;
    }
    /// <summary>
    /// Starts only when idle, so callers can call it every frame without restarting the clip.
    /// </summary>
    private void playSound(AudioSource a) {
        if (!a.isPlaying) {
            a.Play();
        }
    }
    private void stopSound(AudioSource a) {
        if (a.isPlaying) {
            a.Stop();
        }
    }
    private float getAudioTime(AudioSource a) {
        return a.time;
    }
    private float getAudioRemainingTime(AudioSource a) {
        return a.clip.length - a.time;
    }
    /// <summary>
    /// Seeks only to a time inside the clip.
    /// </summary>
    private void setAudioTime(AudioSource a, float newTime) {
        if (newTime < a.clip.length) {
            a.time = newTime;
        }
    }

    /// <summary>
    /// Zero values make updateCornerRotation skip rotation.
    /// </summary>
    public void resetCorner() {
        cornerDegree = 0;
        cornerArcLength = 0;
    }
    public void setCorner(float degree, float arcLength) {
        cornerDegree = degree;
        cornerArcLength = arcLength;
    }
}
