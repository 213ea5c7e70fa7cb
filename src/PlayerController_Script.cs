/*
 * Drives an object through its CharacterController: holding J or W raises speed by acceleration
 * each fixed step up to maxSpeed, otherwise friction lowers it toward zero, and the object moves
 * forward at that speed.
 */
using UnityEngine;

public class PlayerController_Script : MonoBehaviour
{
    private float speed;
    [SerializeField]
    private float acceleration = 0.3f;
    [SerializeField]
    private float friction = 0.6f;
    [SerializeField]
    private float rotationSpeed = 1f;
    [SerializeField]
    private float maxSpeed = 20f;

    // Use this for initialization
    void Start()
    {
    }

    void FixedUpdate()
    {
        if (Input.GetKey(KeyCode.J) || Input.GetKey(KeyCode.W))
        {
            // With the defaults at 50 steps a second, going from 0 to 20 takes 67 steps, about 1.3
            // s.
            speed += acceleration;
            if (speed >= maxSpeed)
            {
                speed = maxSpeed;
            }
        }
        else
        {
            speed -= friction;
            if (speed <= 0)
            {
                speed = 0;
            }
        }

        CharacterController controller = GetComponent<CharacterController>();

        controller.Move (this.gameObject.transform.forward * speed * Time.deltaTime);


        // Turning rate scales with speed, so a stopped object cannot turn.
        transform.Rotate(Vector3.up * Time.deltaTime * Input.GetAxisRaw("Horizontal") * rotationSpeed * speed);
    }
}
