/*
 * Moves an AI object toward the children of Path in child order and can swap itself for a
 * shattered copy. Shatter hands this object, its speed and breakTime to the copy's
 * AIShatterController and deactivates itself; the copy later reactivates it and calls
 * setRecovring. While recovering, FixedUpdate holds the object still and Update ramps every child
 * Light from 0 to full intensity over recoverTime.
 */
using System.Collections.Generic;
using UnityEngine;

public class AiController : MonoBehaviour
{
    [SerializeField]
    private GameObject shatteredAI;
    [SerializeField]
    private GameObject Path;
    [SerializeField]
    private float speed;
    [SerializeField]
    private float breakTime;
    [SerializeField]
    private float recoverTime;

    bool recovring;
    float lightFadeTimer;

    List<GameObject> list;
    int trigNum;
    bool end;

    // Use this for initialization
    void Start()
    {
        recovring = false;

        end = false;
        trigNum = 0;

        list = new List<GameObject>();
        for(int i = 0; i < Path.transform.childCount; i++)
        {
            list.Add(Path.transform.GetChild(i).gameObject);
        }
    }

    public void setRecovring()
    {
        recovring = true;
        print(recovring);
    }

    // Update is called once per frame
    void Update()
    {
        if (recovring)
        {
            lightFadeTimer += Time.deltaTime;
            Light[] lights = GetComponentsInChildren<Light>();
            if (lightFadeTimer >= recoverTime)
            {
                foreach(Light light in lights)
                {
                    light.intensity = 1; 
                }
                recovring = false;
                lightFadeTimer = 0;
                return;
            }
            // With recoverTime 2, half a second in gives intensity 0.25; the last frame sets
            // exactly 1 and ends recovery.
            foreach (Light light in lights)
            {
                light.intensity = lightFadeTimer / recoverTime; 
            }
        }
    }
    void FixedUpdate()
    {
        if (!recovring)
        {
            transform.LookAt(list[trigNum].transform.position);
            transform.position = transform.position + transform.forward.normalized * speed * Time.fixedDeltaTime;
        }
    }

    public void Shatter()
    {
        GameObject instance = Instantiate(shatteredAI, transform.position, Quaternion.identity);
        instance.transform.position = transform.position;
        instance.transform.localRotation = transform.localRotation;
        instance.GetComponent<AIShatterController>().setOriginal(gameObject);
        instance.GetComponent<AIShatterController>().StartShattering(speed, breakTime);
        // Deactivating stops this object's updates until the shattered copy reactivates it.
        gameObject.SetActive(false);
    }

    // Distance collider for waypoints
    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "AINodes")
        {
            if (trigNum < list.Count - 1)
            {
                trigNum += 1;
            }
            else
            {
                // trigNum stays on the last index, so the object keeps steering toward the final
                // node.
                end = true;
            }
        }
    }
}
