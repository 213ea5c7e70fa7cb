/*
 * Smoothly follows a target: each fixed step the camera moves a fraction of the way toward a point
 * behind and above it and turns a fraction toward its rotation. setTarget switches the followed
 * object at run time, and pressing R reloads the main scene named in PlayerStats.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraController_v2 : MonoBehaviour
{
    [SerializeField]
    private GameObject targetToFollow;
    [SerializeField]
    private float verticalOffset = 2f;
    [SerializeField]
    private float horizontalOffset = -6f;
    [SerializeField]
    private float rotationDelay = 2f;
    [SerializeField]
    private float accelDelay = 2f;

    /// <summary>
    /// Returns the point lying distance units along the rotation's forward direction from position.
    /// </summary>
    public Vector3 GetPosition(Quaternion rotation, Vector3 position, float distance)
    {
        Vector3 direction = rotation * Vector3.forward;
        return position + direction * distance;
    }

    void followTarget()
    {
        // With fixedDeltaTime 0.02 and accelDelay 2, t is 0.01, so the position closes about
        // 63% of the gap in accelDelay seconds.
        float actualAccelDelay = Time.fixedDeltaTime / accelDelay;

        transform.position = Vector3.Lerp(transform.position, 
            targetToFollow.transform.position + transform.forward * horizontalOffset + transform.up * verticalOffset, actualAccelDelay);
        // With fixedDeltaTime 0.02 and rotationDelay 2 the factor is 0.04, so each step closes 4%
        // of the remaining rotation.
        transform.rotation = Quaternion.Lerp(transform.rotation, targetToFollow.transform.rotation, Time.fixedDeltaTime * rotationDelay);
    }

    // Use this for initialization
    void Start()
    {
        followTarget();
    }

    void FixedUpdate()
    {
        followTarget();

        if (Input.GetKeyDown(KeyCode.R))
        {
            SceneManager.LoadScene(PlayerStats.MainSceneName, LoadSceneMode.Single);
        }
    }

    public void setTarget(GameObject newTarget)
    {
        targetToFollow = newTarget;
    }
}
