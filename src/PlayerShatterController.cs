using UnityEngine;

public class PlayerShatterController : MonoBehaviour {
    /// <summary>
    /// pausing is entered twice: between shattering and returning, and just before the object is
    /// destroyed.
    /// </summary>
    private enum ShatterState { shattering, pausing, returning}
    [SerializeField]
    private GameObject player;
    private CameraController_v2 cameraController;
    // Default is 1.0f
    private float breakTime = 1.0f;
    private bool shattering;
    /// <summary>
    /// Each child's offset from the centre at the start, stored in child order like randomLengths.
    /// </summary>
    private Vector3[] initialPositions;
    /// <summary>
    /// Factor each piece's offset is pushed out to at full shatter.
    /// </summary>
    private float[] randomLengths;

    // Initializers
    [SerializeField]
    private float shatterDuration;
    [SerializeField]
    private float pauseDuration;
    [SerializeField]
    private float returnDuration;
    [SerializeField]
    private float shatteringRangeMin;
    [SerializeField]
    private float shatteringRangeMax;
    [SerializeField]
    private AudioClip shatterClip;
    [SerializeField]
    private AudioClip shatterReverseClip;
    private AudioSource shatterAudio;
    private AudioSource shatterReverseAudio;

    // State
    float timer;
    ShatterState currentState;

    // Counter
    private float breakTimer;
    private float speed;
    private float speedHolder;
    void Start () {
        shatterAudio = AddAudio(shatterClip, false, false, 0.6f);
        shatterReverseAudio = AddAudio(shatterReverseClip, false, false, 0.6f);
    }

    public void StartShattering(float playerSpeed, float newBreakTime, CameraController_v2 newCamera) {
        cameraController = newCamera;
        breakTime = newBreakTime;
        // Keeps the slowdown inside the shattering phase: with breakTime 2 and shatterDuration
        // 1.5, the car stops at 1.5 s.
        breakTime = Mathf.Min(shatterDuration, breakTime);
        speedHolder = playerSpeed;
        speed = playerSpeed;
        breakTimer = 0;
        initialPositions = new Vector3[transform.childCount];
        randomLengths = new float[transform.childCount];
        int i = 0;
        foreach (Transform child in transform) {
            initialPositions[i] = child.transform.position - transform.position;
            randomLengths[i] = Random.Range(shatteringRangeMin, shatteringRangeMax);
            i++;
        }
        currentState = ShatterState.shattering;
    }
    private void FixedUpdate() {
        switch (currentState) {
            case ShatterState.shattering:
                playSound(shatterAudio);
                breakTimer += Time.fixedDeltaTime;
                // Lerp clamps its fraction, so speed stays at zero once breakTimer passes
                // breakTime.
                speed = Mathf.Lerp(speedHolder, 0, breakTimer / breakTime); 
                CharacterController controller = GetComponent<CharacterController>();
                controller.Move(gameObject.transform.forward * speed * Time.fixedDeltaTime);
                int i = 0;
                 foreach (Transform child in transform) {
                    float progress = timer / shatterDuration;
                    
                    // Sine easing moves pieces fast at first and then lets them settle; at half
                    // time they are about 0.71 of the way to their random length.
                    progress = Mathf.Sin(progress * Mathf.PI * 0.5f);
                    child.transform.position = transform.position + initialPositions[i] * Mathf.Lerp(1, randomLengths[i], progress);
                    i++;
                }
                timer += Time.fixedDeltaTime;
                if (timer >= shatterDuration) {
                    timer = 0.0f;
                    currentState = ShatterState.pausing;
                }
                break;
            case ShatterState.pausing:
                timer += Time.fixedDeltaTime;
                if (timer >= pauseDuration) {
                    timer = 0.0f;
                    currentState = ShatterState.returning;
                }
                break;
            case ShatterState.returning:
                // Both helpers check isPlaying, so calling them every step does not restart a clip
                // that is playing.
                stopSound(shatterAudio);
                playSound(shatterReverseAudio);
                int j = 0;
                foreach (Transform child in transform) {
                    float progress = timer / returnDuration;
                    // Cosine easing starts slow and speeds up, mirroring the outward curve as each
                    // piece returns from its random length to factor 1.
                    progress = 1-Mathf.Cos(progress * Mathf.PI * 0.5f);
                    child.transform.position = transform.position + initialPositions[j] * Mathf.Lerp(randomLengths[j], 1, progress);

                    j++;
                }
                timer += Time.fixedDeltaTime;
                if (timer >= returnDuration) {
                    timer = 0.0f;
                    currentState = ShatterState.pausing;
                    // Reactivating the player runs its OnEnable, which enters recover; the player
                    // is then moved to where the wreck slid and the camera follows it again.
                    player.SetActive(true);
                    player.transform.position = transform.position;
                    cameraController.setTarget(player);
                    Destroy(gameObject);
                }
                break;
        }
    }
    public void setPlayer(GameObject p) {
        player = p;
    }
    private AudioSource AddAudio(AudioClip clip, bool loop, bool playAwake, float vol) {
        AudioSource newAudio = gameObject.AddComponent<AudioSource>();
        newAudio.clip = clip;
        newAudio.loop = loop;
        newAudio.playOnAwake = playAwake;
        newAudio.volume = vol;
        return newAudio;
    }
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
    private void setAudioTime(AudioSource a, float newTime) {
        if (newTime < a.clip.length) {
            a.time = newTime;
        }
    }

}
