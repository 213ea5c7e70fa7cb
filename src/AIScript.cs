/*
 * Drives an object around a closed loop of waypoints taken from the children of Path. Start copies
 * them in child order, and each FixedUpdate faces the current one and moves forward at speed units
 * per second. Entering any trigger tagged AINodes then moves on to the next waypoint.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIScript : MonoBehaviour
{
    [SerializeField]
    private GameObject Path;
    [SerializeField]
    private float speed;

    List<GameObject> list;
    int trigNum;

    // Use this for initialization
    void Start()
    {
        trigNum = 0;

        list = new List<GameObject>();
        for(int i = 0; i < Path.transform.childCount; i++)
        {
            list.Add(Path.transform.GetChild(i).gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
    void FixedUpdate()
    {
        transform.LookAt(list[trigNum].transform.position);
        transform.position = transform.position + transform.forward.normalized * speed * Time.fixedDeltaTime;
    }

    // Distance collider for waypoints
    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "AINodes")
        {
            // After the last waypoint the index wraps to 0, so with three nodes it runs 0, 1, 2,
            // 0.
            if (trigNum < list.Count - 1)
            {
                trigNum += 1;
            }
            else
            {
                trigNum = 0;
            }
        }
    }
}
