/*
 * Plays a break-apart effect on a copy standing in for an AI object. StartShattering records each
 * child shard's offset and a random stretch factor, then FixedUpdate steps through three states.
 * While shattering, the body slows to zero through its CharacterController as shards ease outward;
 * pausing only waits; returning eases them back with the reverse sound. At the end the stored
 * original is moved here, told to recover and reactivated, and this copy is destroyed.
 * StartShattering must run before the first FixedUpdate, since the default state is shattering and
 * the arrays are only created there.
 */
using UnityEngine;

public class AIShatterController : MonoBehaviour {

    [SerializeField]
    private GameObject original;

    private bool shattering;
    /// <summary>
    /// World-space offset of each shard from this object at StartShattering, in child order; shards
    /// are placed at this object's current position plus a scaled offset, so they travel with the
    /// sliding body.
    /// </summary>
    private Vector3[] initialPositions;
    /// <summary>
    /// Per-shard outward scale factor from shatteringRangeMin to shatteringRangeMax, where 1 is the
    /// shard's starting offset.
    /// </summary>
    private float[] randomLengths;
    /// <summary>
    /// Phase timer shared by all three states and reset to 0 at each transition; breakTimer tracks
    /// the slowdown on its own.
    /// </summary>
    private float timer;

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


    private ShatterState currentState;

    private enum ShatterState
    {
        shattering,
        pausing,
        returning
    }

    private float breakTimer;
    private float breakTime = 1;
    private float speed;
    private float speedHolder;

    // Use this for initialization
    void Start()
    {
        shatterAudio = AddAudio(shatterClip, false, false, 0.6f);
        shatterReverseAudio = AddAudio(shatterReverseClip, false, false, 0.6f);
    }

    public void StartShattering(float playerSpeed, float newBreakTime)
    {
        breakTime = newBreakTime;
        // Capping at shatterDuration makes the slowdown end no later than the outward phase.
        breakTime = Mathf.Min(shatterDuration, breakTime);
        speedHolder = playerSpeed;
        speed = playerSpeed;
        breakTimer = 0;
        initialPositions = new Vector3[transform.childCount];
        randomLengths = new float[transform.childCount];

        // Storing the initial positions local to the (this) game object
        // Storing the random lengths between a range set in the inspector
        var index = 0;
        foreach (Transform shardTransform in transform)
        {
            initialPositions[index] = shardTransform.transform.position - transform.position;
            randomLengths[index] = Random.Range(shatteringRangeMin, shatteringRangeMax);
            index++;
        }
        currentState = ShatterState.shattering;
    }

    void FixedUpdate()
    {
        switch (currentState)
        {
            case ShatterState.shattering:
                // Called every step, so the clip starts once and, as the source does not loop,
                // starts again if it ends before the phase does.
                playSound(shatterAudio);

                breakTimer += Time.fixedDeltaTime;
                // Mathf.Lerp clamps its factor, so speed reaches 0 at breakTime and stays there;
                // with speedHolder 20 and breakTime 0.5, breakTimer 0.25 gives speed 10.
                speed = Mathf.Lerp(speedHolder, 0, (breakTimer / breakTime));
                CharacterController controller = GetComponent<CharacterController>();
		        controller.Move (this.gameObject.transform.forward * speed * Time.fixedDeltaTime); 


                var index = 0;
                foreach (Transform shardTransform in transform)
                {
                    var progress = timer / shatterDuration;
                    // Sine easing moves fast first and slows near the end: with shatterDuration 1,
                    // timer 0.5 and a factor of 3, progress is about 0.71 and the offset is scaled
                    // by about 2.41.
                    progress = Mathf.Sin(progress * Mathf.PI * 0.5f);
                    shardTransform.transform.position = transform.position + initialPositions[index] * Mathf.Lerp(1, randomLengths[index], progress);
                    index++;
                }

                timer += Time.fixedDeltaTime;
                // The outward phase holds for pauseDuration before returning.
                if (timer >= shatterDuration)
                {
                    timer = 0f;
                    currentState = ShatterState.pausing;
                }

                break;
            case ShatterState.pausing:            
                timer += Time.fixedDeltaTime;
                if (timer >= pauseDuration)
                {
                    timer = 0f;
                    currentState = ShatterState.returning;
                }
                break;
            case ShatterState.returning:
                stopSound(shatterAudio);
                playSound(shatterReverseAudio);

                var indx = 0;
                foreach (Transform shardTransform in transform)
                {
                    var progress = timer / returnDuration;
                    // 1 - cos starts slow and speeds up, so shards leave their far point gently
                    // and arrive back quickly.
                    progress = 1 - Mathf.Cos(progress * Mathf.PI * 0.5f);
                    shardTransform.transform.position = transform.position + initialPositions[indx] * Mathf.Lerp(randomLengths[indx], 1, progress);
                    indx++;
                }

                timer += Time.fixedDeltaTime;
                if (timer >= returnDuration)
                {
                    timer = 0f;
                    currentState = ShatterState.pausing;
                    // The original is set to recover and moved before it is reactivated, so its
                    // first active frame starts here with movement held off.
                    original.GetComponent<AiController>().setRecovring();
                    original.transform.position = transform.position;
                    original.SetActive(true);
                    Destroy(this.gameObject);
                }
                break;
        }
    }

    public void setOriginal(GameObject o)
    {
        original = o;
    }


    /// <summary>
    /// Adds a new AudioSource component each call; Start makes two, keeping the forward and reverse
    /// clips on separate sources.
    /// </summary>
    AudioSource AddAudio(AudioClip clip, bool loop, bool playAwake, float vol)
    {
        AudioSource newAudio = gameObject.AddComponent<AudioSource>();
        newAudio.clip = clip;
        newAudio.loop = loop;
        newAudio.playOnAwake = playAwake;
        newAudio.volume = vol;

        return newAudio;
    }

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

    void setAudioTime(AudioSource a, float newTime)
    {
        // Times at or past the clip's length are ignored and the position is left unchanged.
        if (newTime < a.clip.length)
        {
            a.time = newTime;
        }
    }
}
