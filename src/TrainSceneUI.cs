/*
 * Connects the whistle and toggle buttons to the TrainScene found at start, and turns both buttons
 * with device orientation.
 */
using UnityEngine;

public class TrainSceneUI : MonoBehaviour {

    TrainScene scene = null;

    public GameObject whistleButtonGO;
    public GameObject toggleButtonGO;

    public Texture2D trainButtonTexture;
    public Texture2D trackButtonTexture;

	// Use this for initialization
	void Start () {
        scene = FindObjectOfType<TrainScene>();
        UIEventListener.Get(whistleButtonGO).onClick += OnWhistleButtonClick;
        UIEventListener.Get(toggleButtonGO).onClick += OnToggleButtonClick;
    }

    void Update() {
        
    }

    void OnWhistleButtonClick(GameObject sender) {
        Debug.Log("Whistle button click");
        scene.PlayWhistle();
    }

    void OnToggleButtonClick(GameObject sender) {
        Debug.Log("Toggle button click");
        var now = scene.UserToggleScene();
        // UserToggleScene returns true when the train is showing. The button then shows the track
        // texture, and it shows the train texture while the track is showing.
        toggleButtonGO.GetComponent<UITexture>().mainTexture = now ? trackButtonTexture : trainButtonTexture;
    }

    void OnDeviceOrientationChange(float buttonAngle) {
        // Each button turns to buttonAngle about the z axis over 0.25 s.
        TweenRotationNearest.Begin(whistleButtonGO, 0.25f, Quaternion.AngleAxis(buttonAngle, new Vector3(0, 0, 1)));
        TweenRotationNearest.Begin(toggleButtonGO, 0.25f, Quaternion.AngleAxis(buttonAngle, new Vector3(0, 0, 1)));
    }
}
