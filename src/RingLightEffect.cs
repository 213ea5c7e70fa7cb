/*
 * Switches the emission of the second material on the first child's mesh between a fixed colour
 * and black; Start turns it off.
 */
using UnityEngine;

public class RingLightEffect : MonoBehaviour {

	// Use this for initialization
	void Start () {
        lightDown();
	}

    public void lightUp()
    {
        MeshRenderer mr = transform.GetChild(0).GetComponent<MeshRenderer>();

        // Renderer.materials gives this renderer its own material instances, so the change affects
        // only this ring.
        Material ringMat = mr.materials[1];
        Color myColour = new Color(1, 0f, 0.80784314f);
        Color finalColor = myColour * Mathf.LinearToGammaSpace(0.8f);
        ringMat.SetColor("_EmissionColor", finalColor);
    }

    public void lightDown()
    {
        MeshRenderer mr = transform.GetChild(0).GetComponent<MeshRenderer>();

        Material ringMat = mr.materials[1];
        Color myColour = new Color(1, 0f, 0.80784314f);
        // LinearToGammaSpace(0) is 0, so the emission colour becomes black.
        Color finalColor = myColour * Mathf.LinearToGammaSpace(0f);
        ringMat.SetColor("_EmissionColor", finalColor);
    }
}
