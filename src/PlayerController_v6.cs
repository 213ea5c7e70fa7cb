/*
 * Drives a player car through a Unity race. Awake builds the audio sources and reads the saved
 * high score, and Start begins a countdown. From then on a PlayerState value chooses what Update
 * and FixedUpdate do each frame: Update reads the steering, gear and boost keys, scores distance
 * and refreshes the HUD, while FixedUpdate applies acceleration or friction and moves the
 * CharacterController. Trigger contacts switch the state between straight, turn, finish and
 * broken. A crash hands the camera to a shattered copy and disables this object until OnEnable
 * brings it back with a recover fade, and once the car stops after finishing, the score goes into
 * PlayerStats and a new scene loads.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using UnityEngine.UI;
using System.IO;
using UnityEngine.SceneManagement;

public class PlayerController_v6 : MonoBehaviour
{
    /// <summary>
    /// Lap countdown in seconds. updateUI forces the finish state once the whole elapsed stopwatch
    /// seconds reach it.
    /// </summary>
    [SerializeField]
    int maxLapTime = 90;

    [SerializeField]
    CameraController_v2 cameraController;
    [SerializeField]
    GameObject shatteredCar;
    /// <summary>
    /// Music playback position saved at a crash, so OnEnable can resume the music from there.
    /// </summary>
    float bgmTime;
    GameObject shattered;

    /// <summary>
    /// Unity runs Awake before OnEnable and Start, so these audio sources exist when OnEnable first
    /// calls setAudioTime and when Start plays the engine.
    /// </summary>
    private void Awake()
    {
        playerDeath = 0;
        playerScore = PlayerStats.Score;
        audioMusic = AddAudio(clipMusic, true, true, 0.6f);
        audioEngine = AddAudio(clipEngine, true, false, 1f);
        audioCountDown = AddAudio(clipCountDown, false, false, 1f);
        // Random.Range with int bounds excludes the upper bound, so the result is 1 to 5, one per
        // prepare clip.
        int prepareIndex = UnityEngine.Random.Range(1, 6);
        qualifiedText.text = string.Empty;

        switch (prepareIndex)
        {
            case 1: audioPrepare = AddAudio(clipPrepare1, false, false, 1f); break;
            case 2: audioPrepare = AddAudio(clipPrepare2, false, false, 1f); break;
            case 3: audioPrepare = AddAudio(clipPrepare3, false, false, 1f); break;
            case 4: audioPrepare = AddAudio(clipPrepare4, false, false, 1f); break;
            case 5: audioPrepare = AddAudio(clipPrepare5, false, false, 1f); break;
        }

        Load();
    }

    /// <summary>
    /// Seconds spent in the recover state. It drives the light and music fade-in and is set back to
    /// 0 when recover ends.
    /// </summary>
    float lightFadeTimer = 0;
    /// <summary>
    /// Speed captured when the finish or a crash begins. The music fade divides the current speed
    /// by it, and the broken branch of fixUpdateAccel lerps down from it.
    /// </summary>
    float speedHolder;
    [SerializeField]
    float breakTime;
    [SerializeField]
    float recoverTime;
    [SerializeField]
    float boostTime;
    /// <summary>
    /// Grows by the fixed step while boosted. It is never lowered in this class, so turbo totals
    /// boostTime seconds per run; after that, Q toggles the gear instead.
    /// </summary>
    float boostTimer;

    #region defaultPlayerSettings

    [SerializeField]
    float acceleration;       // Increments to speed
    [SerializeField]
    float normalFriction;
    /// <summary>
    /// Applied only while the throttle is held and speed is above currentMaxSpeed, so a drop to a
    /// lower cap is eased rather than cut.
    /// </summary>
    [SerializeField]
    float gearShiftFriction;     // Delays speeding up after gear shift
    [SerializeField]
    float endSlideFriction;      // Delays expensive sliding after finish
    float speed;
    /// <summary>
    /// Cap that fixUpdateAccel clamps to. Gear, sideline and turbo settings each reassign it.
    /// </summary>
    float currentMaxSpeed;
    float rotateDegree;
    /// <summary>
    /// Set once to highGearMaxSpeed in Start. It is only a divisor for score rate, engine sound and
    /// corner assistance, never a cap.
    /// </summary>
    float maxSpeed;

    /// <summary>
    /// Lap stopwatch. It starts when the countdown ends and stops in the finish state.
    /// </summary>
    Stopwatch timer;
    float countDownTimer;
    private enum CountDownState
    {
        prepare, three, two, one
    }
    CountDownState currentCountDownState;
    #endregion

    #region lowGearSettings
    [SerializeField]
    float lowGearRotateDegree;
    [SerializeField]
    float lowGearMaxSpeed;
    #endregion

    #region highGearSettings
    [SerializeField]
    float highGearRotateDegree;
    [SerializeField]
    float highGearMaxSpeed;
    #endregion

    #region roadEffectSettings
    [SerializeField]
    float sidelineRotateDegree;
    [SerializeField]
    float sidelineMaxSpeed;
    #endregion

    #region turboSettings
    [SerializeField]
    float turboRotateDegree;
    [SerializeField]
    float turboeMaxSpeed;
    #endregion

    #region accelarationSettings

    [SerializeField]
    float normalAcceleration;
    [SerializeField]
    float turboAcceleration;

    [SerializeField]
    CanvasUIController canvasUI;

    #endregion

    /// <summary>
    /// Corner angle in degrees and arc length taken from a TurnStart trigger. While either is zero,
    /// updateCornerRotation does not turn the car.
    /// </summary>
    float cornerDegree;
    float cornerArcLength;
    int highScore;
    int playerScore;
    int playerDeath;

    [SerializeField]
    Sprite ui_sprite1;
    [SerializeField]
    Sprite ui_sprite2;
    [SerializeField]
    Sprite ui_sprite_turbo;
    [SerializeField]
    Image ui_gear;
    [SerializeField]
    Text qualifiedText;
    enum GearState
    {
        low,
        high,
    }
    enum PlayerState
    {
        prepare,
        ready,
        straight,
        turn,
        finish,
        broken,
        recover,
        boosted,
    }
    GearState currentGear;
    /// <summary>
    /// Chosen by the countdown, trigger contacts, timers and OnEnable, and read by both Update and
    /// FixedUpdate.
    /// </summary>
    PlayerState currentState;
    float scoreTimer;

    [SerializeField]
    AudioClip clipMusic;
    [SerializeField]
    AudioClip clipEngine;
    [SerializeField]
    GameObject startRing;
    [SerializeField]
    AudioClip clipPrepare1;
    [SerializeField]
    AudioClip clipPrepare2;
    [SerializeField]
    AudioClip clipPrepare3;
    [SerializeField]
    AudioClip clipPrepare4;
    [SerializeField]
    AudioClip clipPrepare5;
    [SerializeField]
    AudioClip clipCountDown;
    AudioSource audioMusic;
    AudioSource audioEngine;
    AudioSource audioPrepare;
    AudioSource audioCountDown;

    /// <summary>
    /// Runs after the first OnEnable, which set recover, so the state is overwritten with prepare
    /// here. The stopwatch is created before the first Update reads it in updateUI.
    /// </summary>
    void Start()
    {
        currentState = PlayerState.prepare;
        resetCorner();
        updateGear();
        currentCountDownState = CountDownState.prepare;
        timer = new System.Diagnostics.Stopwatch();
        maxSpeed = highGearMaxSpeed;
        audioEngine.Play();
        fixUpdateSound();
    }

    void Update()
    {
        // Pressing T sends the car to finish from any state.
        if (Input.GetKeyDown(KeyCode.T))
        {
            currentState = PlayerState.finish;
        }
        switch (currentState)
        {
            case PlayerState.prepare: updatePrepareState(); break;
            // Boosted frames skip gear changes and the road raycast, so updateGear cannot
            // overwrite the turbo caps that FixedUpdate sets.
            case PlayerState.boosted: updateScore(); updatePlayerRotation(); checkBoost(); break;
            case PlayerState.ready:   updateScore(); updatePlayerRotation(); checkChangeGear(); updateRoadRaycast(); checkPlaceMarker();  break;
            case PlayerState.straight:updateScore(); updatePlayerRotation(); checkChangeGear(); updateRoadRaycast(); checkPlaceMarker(); checkBoost();
                break;
            case PlayerState.turn:    updateScore(); updatePlayerRotation(); checkChangeGear(); updateRoadRaycast(); checkPlaceMarker(); updateCornerRotation(); checkBoost();
                break;
            case PlayerState.finish: break;
            case PlayerState.broken:
                // This runs once per crash. The shattered copy takes the player's pose and speed,
                // the camera follows it, and disabling this object stops Update so no second copy
                // is spawned.
                shattered = GameObject.Instantiate(shatteredCar, transform.position, Quaternion.identity);
                cameraController.setTarget(shattered);
                shattered.transform.position = transform.position;
                shattered.transform.localRotation = transform.localRotation;
                shattered.GetComponent<PlayerShatterController>().setPlayer(this.gameObject);
                shattered.GetComponent<PlayerShatterController>().StartShattering(speed, breakTime, cameraController) ;
                bgmTime = getAudioTime(audioMusic);
                this.gameObject.SetActive(false);
                break;
            // FixedUpdate has no recover case, so the car stands still while its lights and the
            // music fade in over recoverTime.
            case PlayerState.recover:
                playSound(audioEngine);
                lightFadeTimer += Time.deltaTime;
                Light[] lights = GetComponentsInChildren<Light>();
                if (lightFadeTimer >= recoverTime)
                {
                    audioMusic.volume = 0.6f;
                    foreach (Light l in lights)
                    {
                        l.intensity = 1;
                    }
                    currentState = PlayerState.straight;
                    lightFadeTimer = 0;
                }
                else
                {
                    // With recoverTime 2, after 0.5 s the music volume is 0.25 × 0.6 = 0.15 and
                    // the light intensity is 0.25.
                    audioMusic.volume = lightFadeTimer / recoverTime * 0.6f;
                    foreach (Light l in lights)
                    {
                        l.intensity = lightFadeTimer / recoverTime;
                    }
                }
                break;
                
        }

        updateUI();
    }

    /// <summary>
    /// Every frame switches all lamps off, then lights only the lamp for the current step, so one
    /// lamp shows at a time until the last step lights them all and leaves prepare. Prepare lasts 3
    /// s, then each lamp lasts 1 s.
    /// </summary>
    void updatePrepareState()
    {
        MeshRenderer[] lightRenderer = startRing.GetComponentsInChildren<MeshRenderer>();
        Color baseColor = new Color(0f, 0.9586205f, 1f);
        // LinearToGammaSpace of 0 and 1 returns 0 and 1, so off is black and on is the full base
        // colour.
        Color off = baseColor * Mathf.LinearToGammaSpace(0);
        Color on = baseColor * Mathf.LinearToGammaSpace(1f);
        startRing.GetComponent<MeshRenderer>().materials[1].SetColor("_EmissionColor", off);
        lightRenderer[1].material.SetColor("_EmissionColor", off);
        lightRenderer[2].material.SetColor("_EmissionColor", off);
        lightRenderer[3].material.SetColor("_EmissionColor", off);
        countDownTimer += Time.deltaTime;
        switch (currentCountDownState)
        {
            case CountDownState.prepare:
                // Starting the clip at 3 s minus its length makes it end near the 3 s mark; a clip
                // longer than 3 s starts on the first frame. playSound skips the call while the
                // clip plays, so it is not restarted each frame.
                if(countDownTimer >= 3 - audioPrepare.clip.length)
                {
                    playSound(audioPrepare);
                }
                if (countDownTimer >= 3)
                {
                    stopSound(audioPrepare);
                    countDownTimer = 0;
                    playSound(audioCountDown);
                    currentCountDownState = CountDownState.three;
                }
                break;
            case CountDownState.three:
                lightRenderer[1].material.SetColor("_EmissionColor", on);
                if (countDownTimer >= 1)
                {
                    // Subtracting 1 instead of zeroing keeps the frame overshoot, so the steps
                    // stay aligned to whole seconds.
                    countDownTimer -= 1;
                    currentCountDownState = CountDownState.two;
                }
                break;

            case CountDownState.two:
                lightRenderer[2].material.SetColor("_EmissionColor", on);
                if (countDownTimer >= 1)
                {
                    countDownTimer -= 1;
                    currentCountDownState = CountDownState.one;
                }
                break;

            case CountDownState.one:
                lightRenderer[3].material.SetColor("_EmissionColor", on);
                if (countDownTimer >= 1)
                {
                    lightRenderer[1].material.SetColor("_EmissionColor", on);
                    lightRenderer[2].material.SetColor("_EmissionColor", on);
                    lightRenderer[3].material.SetColor("_EmissionColor", on);
                    startRing.GetComponent<MeshRenderer>().materials[1].SetColor("_EmissionColor", on);
                    countDownTimer -= 1;
                    // updatePrepareState is no longer called after this, so all lamps stay lit.
                    currentState = PlayerState.ready;
                    playSound(audioMusic);
                    timer.Start();
                }
                break;

        }
    }

    /// <summary>
    /// Resets acceleration to normalAcceleration, which ends turbo acceleration, and applies the
    /// current gear's steering rate, speed cap and HUD sprite. updateRoadRaycast calls it every
    /// frame off the sideline, so a gear toggle takes effect on the next frame.
    /// </summary>
    void updateGear()
    {
        acceleration = normalAcceleration;
        switch (currentGear)
        {
            case GearState.low:  changeRotateAndSpeed(lowGearRotateDegree, lowGearMaxSpeed); ui_gear.sprite = ui_sprite1; break;
            case GearState.high: changeRotateAndSpeed(highGearRotateDegree, highGearMaxSpeed); ui_gear.sprite = ui_sprite2; break;
        }
    }

    void updateScore()
    {
        // At speed equal to maxSpeed, scoreTimer grows by 1 per second, worth 100 points. Only one
        // point is added per call; any extra carries over in scoreTimer.
        scoreTimer += Time.deltaTime * speed / maxSpeed;
        if (scoreTimer >= 0.01f)
        {
            scoreTimer -= 0.01f;
            playerScore++;
        }
    }

    void updateUI()
    {
        // Integer division on the milliseconds: at 12,345 ms this gives 90 − 12 = 78 shown.
        long time = maxLapTime - timer.ElapsedMilliseconds / 1000;
        if (time <= 0 && currentState != PlayerState.finish)
        {
            currentState = PlayerState.finish;
            speedHolder = speed;
        }
        canvasUI.updateTime(string.Empty + time);
        string seconds = (timer.ElapsedMilliseconds / 1000).ToString();
        // At 12,345 ms the seconds are "12" and the hundredths 345 / 10 = 34, giving "12'34". At
        // 5,070 ms the hundredths are 7, padded to "07", giving "5'07".
        string hundredths = (timer.ElapsedMilliseconds % 1000 / 10).ToString();
        int maxPadding = 2;
        int padding = maxPadding - hundredths.Length;
        for(int i = 0; i < padding; i++)
        {
            hundredths = '0' + hundredths;
        }
        canvasUI.updateLapTime(seconds + "'" + hundredths);
        canvasUI.updateSpeed(Mathf.FloorToInt(speed).ToString());
        // The high score shown is the larger of this run's score and the saved high score.
        canvasUI.updateHighScore(Mathf.Max(playerScore, highScore).ToString());
        canvasUI.updateScore(playerScore.ToString());

    }

    /// <summary>
    /// theta equals cornerDegree × dist / arcLength, so the turns over the whole arc add up to
    /// cornerDegree. With 90 degrees, arc 100, speed 50 and a 0.02 s frame, dist is 1 and the car
    /// turns 0.9 degrees.
    /// </summary>
    void updateCornerRotation()
    {
        if ((cornerArcLength < 0) || (cornerArcLength > 0))
        {
            if ((cornerDegree < 0) || (cornerDegree > 0))
            {
                float dist = Time.deltaTime * speed;
                float theta = cornerDegree / (cornerArcLength / dist); // in degrees
                transform.Rotate(Vector3.up * theta);
            }
        }
    }

    void updatePlayerRotation()
    {
        if (Input.GetKey(KeyCode.A))
        {
            // rotateDegree is in degrees per second, because it is scaled by the frame time.
            transform.Rotate(Vector3.up * -rotateDegree * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.D))
        {
            transform.Rotate(Vector3.up * rotateDegree * Time.deltaTime);
        }
    }

    void updateRoadRaycast()
    {
        RaycastHit hit;
        // The ray starts 2 units above the pivot and reaches 10 units down, so it finds ground up
        // to 8 units below the car.
        Ray ray = new Ray(transform.position + Vector3.up * 2f, Vector3.down);
        // An Orange-tagged surface counts as sideline, and its caps replace the gear's for this
        // frame.
        if (Physics.Raycast(ray, out hit, 10f) && hit.transform.tag == "Orange")
        {
            changeRotateAndSpeed(sidelineRotateDegree, sidelineMaxSpeed);
        }
        else
        {
            updateGear();
        }
    }

    void FixedUpdate()
    {
        switch (currentState)
        {
            case PlayerState.boosted:
                // Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
                boostTimer += Time.deltaTime;
                if (boostTimer > boostTime)
                {
                    // When the boost ends, updateGear restores normal acceleration and the gear
                    // caps before the car returns to straight.
                    updateGear();
                    currentState = PlayerState.straight;
                    fixUpdateAccel(true);
                    fixUpdateSound();
                }
                else
                {
                    // The turbo values are applied again on every step, since checkBoost may have
                    // just entered boosted.
                    currentMaxSpeed = turboeMaxSpeed;
                    acceleration = turboAcceleration;
                    rotateDegree = turboRotateDegree;
                    fixUpdateAccel(true);
                    fixUpdateSound();
                }
                break;
            case PlayerState.prepare:
                break;
            case PlayerState.ready:
            case PlayerState.straight:
                fixUpdateSound();
                fixUpdateAccel(true);
                break;
            case PlayerState.turn:
                fixUpdateSound();
                fixUpdateAccel(true);
                break;
            case PlayerState.finish:
                timer.Stop();
                PlayerStats.LapTime = timer.ElapsedMilliseconds;
                fixUpdateAccel(false);
                fixUpdateFadeoutMusic();
                // To qualify, the run needs no deaths, a lap of at most 90000 ms and a level below
                // 1. The text shows while the car is still sliding.
                if ((PlayerStats.DeathCount <= 0) && (PlayerStats.LapTime <= 90000f) && (PlayerStats.Level < 1))
                {
                    qualifiedText.text = "Qualified!";
                }

                // The scene changes only once the finish slide has brought speed to zero.
                if (speed <= 0)
                {
                    Save();
                    print(PlayerStats.DeathCount);
                    print(PlayerStats.LapTime);
                    print(PlayerStats.Level);
                    if ((PlayerStats.DeathCount <= 0) && (PlayerStats.LapTime <= 90000f) && (PlayerStats.Level < 1))
                    {
                        SceneManager.LoadScene(PlayerStats.LevelTwoSceneName);
                        PlayerStats.Level = 1;
                    }
                    else
                    {
                        SceneManager.LoadScene(PlayerStats.FinishSceneName);
                    }
                    // Later steps before the scene opens would see Level changed and load another.
                    enabled = false;
                }

                break;
            case PlayerState.broken:
                fixUpdateAccel(false);
                fixUpdateFadeoutMusic();
                break;
        }

    }

    /// <summary>
    /// Music volume falls from 0.6 at speedHolder toward 0 as the car slows. Engine pitch and
    /// volume follow speed / maxSpeed.
    /// </summary>
    void fixUpdateFadeoutMusic()
    {
        audioMusic.volume = speed / speedHolder * 0.6f;
        audioEngine.pitch = 0.75f + ((speed / maxSpeed) * 0.5f);
        audioEngine.volume = (speed / maxSpeed) * 0.2f;
    }

    /// <summary>
    /// Engine pitch runs from 0.75 at rest to 1.25 at maxSpeed. At pitch 1 or above, which means at
    /// least half of maxSpeed, up to 0.05 is randomly taken off each step. Volume runs from 0.05 to
    /// 0.35.
    /// </summary>
    void fixUpdateSound()
    {
        if (maxSpeed > 0)
        {
            audioEngine.pitch = 0.75f + ((speed / maxSpeed) * 0.5f);
        }

        if (audioEngine.pitch >= 1)
        {
            audioEngine.pitch -= UnityEngine.Random.Range(0f, 0.05f);
        }

        audioEngine.volume = 0.05f + ((speed / maxSpeed) * 0.3f);
    }

    /// <summary>
    /// Boosted accelerates without input up to the turbo cap. Player control follows the throttle
    /// keys, a broken car lerps down, and any other state uses the end slide. Every branch then
    /// moves the car along its facing.
    /// </summary>
    void fixUpdateAccel(bool playerControl)
    {
        if (currentState == PlayerState.boosted)
        {
            speed += acceleration * Time.fixedDeltaTime;
            if (speed >= currentMaxSpeed)
            {
                speed = currentMaxSpeed;
            }
        } else if (playerControl)
        {
            // Using keyboard
            if(Input.GetKey(KeyCode.J) || Input.GetKey(KeyCode.W))
            {
                speed += acceleration * Time.fixedDeltaTime;
                // Suppose a shift from high to low gear leaves speed at 80 with a cap of 50. With
                // acceleration 10, gearShiftFriction 40 and a 0.02 s step, each step adds 0.2 and
                // takes 0.8, a net loss of 0.6, until speed is clamped at 50.
                if (speed >= currentMaxSpeed)
                {
                    speed -= gearShiftFriction * Time.fixedDeltaTime;
                    if (speed <= currentMaxSpeed)
                    {
                        speed = currentMaxSpeed;
                    }
                }
            }
            else
            {
                // Off-throttle friction applies even above the cap and stops at zero.
                speed -= normalFriction * Time.fixedDeltaTime;
                if (speed <= 0)
                {
                    speed = 0;
                }
            }
        }
        else if (currentState == PlayerState.broken)
        {
            // Mathf.Lerp clamps its fraction to 0 to 1, so speed stays between speedHolder and 0.
            speed = Mathf.Lerp(speedHolder, 0, lightFadeTimer / breakTime);
        }
        else {
            speed -= endSlideFriction * Time.fixedDeltaTime;
            if (speed <= 0)
            {
                speed = 0;
            }
        }
        CharacterController character = this.gameObject.GetComponent<CharacterController>();
        // Steering only rotates the transform; all forward motion goes through this Move call.
        character.Move(this.gameObject.transform.forward * speed * Time.fixedDeltaTime);
    }

    void changeRotateAndSpeed(float newRotateDegree, float newMaxSpeed)
    {
        changeRotateDegree(newRotateDegree);
        changeMaxSpeed(newMaxSpeed);
    }

    void changeRotateDegree(float newRotateDegree)
    {
        rotateDegree = newRotateDegree;
    }

    void changeMaxSpeed(float newMaxSpeed)
    {
        currentMaxSpeed = newMaxSpeed;
    }

    void checkPlaceMarker()
    {
        if (Input.GetKeyDown(KeyCode.I))
        {
            GameObject marker = new GameObject();
            marker.transform.position = transform.position;
            marker.name = "Marker";
            print(transform.position);
        }
    }

    /// <summary>
    /// E or L flips the gear. The new caps apply once updateRoadRaycast calls updateGear.
    /// </summary>
    void checkChangeGear()
    {
        if (Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.L))
        {
            switch (currentGear)
            {
                case GearState.low:  currentGear = GearState.high; break;
                case GearState.high: currentGear = GearState.low; break;
            }
        }

    }

    /// <summary>
    /// Turbo needs PlayerStats.Level of 1 or more. While boost time remains, Q enters boosted;
    /// after that, Q flips the gear.
    /// </summary>
    void checkBoost()
    {
        if ((PlayerStats.Level >= 1) && (Input.GetKeyDown(KeyCode.Q)))
        {
            if (boostTimer < boostTime)
            {
                currentState = PlayerState.boosted;
                ui_gear.sprite = ui_sprite_turbo;
            }
            else
            {
                switch (currentGear)
                {
                    case GearState.low: currentGear = GearState.high; break;
                    case GearState.high: currentGear = GearState.low; break;
                }
            }
        }

    }

    /// <summary>
    /// Each tag is checked separately, so one contact can match only its own branch.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // Hitting an enemy counts a death, keeps the current speed for the fade, breaks the car
        // and shatters the other car.
        if (other.tag == "Enemy")
        {
            PlayerStats.DeathCount ++;
            speedHolder = speed;
            currentState = PlayerState.broken;
            other.GetComponent<AiController>().Shatter();
        }
        if (other.tag == "Finish")
        {
            // The first Finish contact from ready is the start line, and the next one while racing
            // ends the lap. Broken, recover and finish ignore it.
            switch (currentState)
            {
                case PlayerState.ready: currentState = PlayerState.straight; break;
                case PlayerState.straight:
                case PlayerState.turn:
                case PlayerState.boosted: currentState = PlayerState.finish; speedHolder = speed;  break;
            }

        }
        if (other.tag == "TurnStart")
        {
            TurnTriggerController t = other.GetComponent<TurnTriggerController>();
            float baseRatio = 0.1f;
            // At speed equal to maxSpeed the ratio is 0.1; at half speed it is 0.7; at a quarter
            // or less it clamps to 1. Slower entry gets more automatic turning.
            float speedRatio = baseRatio + (1 - (speed / maxSpeed)) * 1.2f;
            speedRatio = Mathf.Clamp(speedRatio, 0, 1);
            setCorner(t.degree * t.supportRatio * speedRatio, t.arcLength);
            currentState = PlayerState.turn;
        }

        if (other.tag == "StraightStart")
        {
            resetCorner();
            currentState = PlayerState.straight;
        }

        // A ring lights only at 80% of lowGearMaxSpeed or more, but leaving any ring always dims
        // it.
        if(other.tag == "Ring" && speed >= lowGearMaxSpeed * 0.8)
        {
            other.GetComponent<RingLightEffect>().lightUp();
        }
        // A sign crash counts a death like an enemy, but the sign itself is hidden.
        if (other.tag == "Sign")
        {
            PlayerStats.DeathCount++;
            print(PlayerStats.DeathCount);
            speedHolder = speed;
            currentState = PlayerState.broken;
            other.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Also runs once after Awake, before Start changes the state to prepare. After a crash it
    /// resumes the music, zeroes speed, reapplies the gear and starts recover.
    /// </summary>
    void OnEnable()
    {
        setAudioTime(audioMusic, bgmTime);
        speed = 0;
        updateGear();
        fixUpdateSound();
        currentState = PlayerState.recover;
    }

    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Ring")
        {
            other.GetComponent<RingLightEffect>().lightDown();
        }
    }
    
    void Save()
    {
        PlayerStats.Score = playerScore;
    }
    
    /// <summary>
    /// The first entry's score becomes the high score. The finally block closes the file even if
    /// reading throws, and with no file the high score is 0.
    /// </summary>
    void Load()
    {
        string filePath = Application.persistentDataPath + "/localHighscore.dat";
        if (File.Exists(filePath))
        {
            FileStream file = File.Open(filePath, FileMode.Open);
            try
            {
                List<HighScoreData> dataList = HighScoreData.ReadList(file);
                highScore = dataList[0].score;
            }
            finally
            {
                file.Close();
            }
        } else
        {
            highScore = 0;
        }
    }

    /// <summary>
    /// Each call adds a new AudioSource to this object, so the car carries one source per sound.
    /// </summary>
    AudioSource AddAudio(AudioClip clip, bool loop, bool playAwake, float vol)
    {
        AudioSource newAudio = this.gameObject.AddComponent<AudioSource>();
        newAudio.clip = clip;
        newAudio.loop = loop;
        newAudio.playOnAwake = playAwake;
        newAudio.volume = vol;
        return newAudio;
    }

    /// <summary>
    /// The isPlaying check lets callers invoke this every frame without restarting the clip.
    /// </summary>
    void playSound(AudioSource a)
    {
        if (!a.isPlaying)
        {
            a.Play();
        }
    }

    void stopSound(AudioSource a)
    {
        if (a.isPlaying)
        {
            a.Stop();
        }
    }

    float getAudioTime(AudioSource a)
    {
        return a.time;
    }

    float getAudioRemainingTime(AudioSource a)
    {
        return a.clip.length - a.time;
    }

    /// <summary>
    /// A time at or past the clip's end is ignored, and the playhead is left unchanged.
    /// </summary>
    void setAudioTime(AudioSource a, float newTime)
    {
        if (newTime < a.clip.length)
        {
            a.time = newTime;
        }
    }

    /// <summary>
    /// Zeroing both values stops the corner turning in updateCornerRotation.
    /// </summary>
    public void resetCorner()
    {
        cornerDegree = 0;
        cornerArcLength = 0;
    }
    public void setCorner(float degree, float arcLength)
    {
        cornerDegree = degree;
        cornerArcLength = arcLength;
    }
}
