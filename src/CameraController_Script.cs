/*
 * Keeps the camera a fixed distance behind and above a target each fixed step while turning it
 * gradually toward the target's rotation; pressing R reloads the scene named TrackScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraController_Script : MonoBehaviour
{
    [SerializeField]
    private GameObject targetToFollow;
    [SerializeField]
    private float verticalOffset = 1f;
    [SerializeField]
    private float horizontalOffset = -4f;
    [SerializeField]
    private float rotationDelay = 5f;

    public Vector3 GetPosition(Quaternion rotation, Vector3 position, float distance)
    {
        Vector3 direction = rotation * Vector3.forward;
        return position + direction * distance;
    }

    void followTarget()
    {
        // The offset uses the camera's own forward and up, so placement follows the camera's
        // lagging rotation rather than the target's facing.
        transform.position = targetToFollow.transform.position + transform.forward * horizontalOffset + transform.up * verticalOffset;
        // Inside FixedUpdate, Time.deltaTime gives the fixed step; at 0.02 with rotationDelay 5
        // each step closes 10% of the remaining angle.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetToFollow.transform.rotation, Time.deltaTime * rotationDelay);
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
            SceneManager.LoadScene("TrackScene", LoadSceneMode.Single);
        }
    }
}
