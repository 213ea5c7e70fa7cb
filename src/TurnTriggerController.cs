/*
 * At Start, folds the origin object's Y angle into -180..180 and sets arcLength to that share of a
 * circle whose radius is the distance from origin to this trigger; for example, 270° becomes -90°,
 * a quarter turn. Both player controllers read these values when they enter a TurnStart collider.
 */
using UnityEngine;

public class TurnTriggerController : MonoBehaviour {

    [SerializeField] private GameObject origin;
    [SerializeField] private GameObject straightStartTrigger;
    [HideInInspector] public float degree;
    [HideInInspector] public float arcLength;


    /// <summary>
    /// Multiplies the corner angle only in PlayerController_v4; PlayerController_v2 does not read
    /// it.
    /// </summary>
    [SerializeField] public float supportRatio;
    // Use this for initialization
    void Start() {
        degree = origin.transform.localEulerAngles.y;

        if (degree > 180) {
            degree = degree - 360;
        }

        float dist = Vector3.Distance(origin.transform.position, transform.position);
        float fullCircle = 2 * Mathf.PI * dist;
        arcLength = fullCircle * (Mathf.Abs(degree) / 360f);
    }

    // Update is called once per frame
    void Update() {

    }
}
