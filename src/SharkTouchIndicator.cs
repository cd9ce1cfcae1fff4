/*
 * Bobs the indicator vertically above its parent and turns it each frame so it faces along the
 * direction from the camera position toward the world origin.
 */
using UnityEngine;

public class SharkTouchIndicator : MonoBehaviour {
	
    public AnimationCurve pointerCurve;
    public float pointerSpeed = 4f;
    public float pointerScale = 0.05f;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
        transform.rotation = Quaternion.LookRotation(-Camera.main.transform.position.normalized, -Vector3.up);
        float t = Time.timeSinceLevelLoad * pointerSpeed;
        // PingPong runs 0 to 1 and back. At speed 4 one full cycle takes 0.5 seconds.
        float pingPong = Mathf.PingPong(t, 1f);
        float offset = pointerCurve.Evaluate(pingPong);
        // With offset 1 and scale 0.05 the height is 0.25.
        float yPos = 0.2f + offset * pointerScale;
        transform.localPosition = new Vector3(0f, yPos, 0f);
    }
}
