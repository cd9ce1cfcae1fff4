using UnityEngine;
using UnityEngine.UI;

public class SphereRotator : MonoBehaviour {
    public Transform Box;
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        // Orbits one degree per frame, so speed depends on frame rate.
        transform.RotateAround(Box.position, Box.forward, 1);
    }

}
