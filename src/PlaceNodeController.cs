/*
 * Drops a copy of Node under NodeGroup at start, and again whenever this object has moved more
 * than distanceBetweenNode from the last one dropped, naming them Node0, Node1 and so on.
 */
using UnityEngine;

public class PlaceNodeController : MonoBehaviour {

    [SerializeField]
    private GameObject Node;
    [SerializeField]
    private GameObject NodeGroup;
    [SerializeField]
    private float distanceBetweenNode;

    private Transform lastNode;
    private float timer;
    private int nodeNumber;

    // Use this for initialization
    void Start () {
        nodeNumber = 0;
        GameObject instance = Instantiate(Node, transform.position, Quaternion.identity);
        instance.name = "Node" + nodeNumber;
        instance.transform.parent = NodeGroup.transform;
        lastNode = instance.transform;
        nodeNumber++;
    }
	
	void FixedUpdate () {
        // Distance is measured from the last node placed, so nodes end up about
        // distanceBetweenNode apart along the route taken.
        if (Vector3.Distance(transform.position, lastNode.position) > distanceBetweenNode)
        {
            GameObject instance = Instantiate(Node, transform.position, Quaternion.identity);
            instance.name = "Node" + nodeNumber;
            instance.transform.parent = NodeGroup.transform;
            nodeNumber++;
            lastNode = instance.transform;
        }
	}
}
