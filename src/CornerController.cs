/*
 * At Start, records the signed Y rotation of this object, folded into -180..180, and the arc
 * length of that angle on a circle whose radius is the distance to turnStartTrigger; for example,
 * 270° becomes -90°, and radius 10 gives 2π·10·90/360 ≈ 15.71.
 */
using UnityEngine;

public class CornerController : MonoBehaviour {
    [SerializeField] private GameObject turnStartTrigger = null;
    [SerializeField] private GameObject straightStartTrigger = null;
    public float degree;
    public float arcLength;

    // Use this for initialization
    void Start() {
        degree = transform.localEulerAngles.y;

        if (degree > 180) {
            degree = degree - 360;
        }

        float dist = Vector3.Distance(transform.position, turnStartTrigger.transform.position);
        float fullCircle = 2 * Mathf.PI * dist;
        arcLength = fullCircle * (Mathf.Abs(degree) / 360f);
    }

    // Update is called once per frame
    void Update() {

    }
}
