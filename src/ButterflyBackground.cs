/*
 * Fades the material's alpha with camera distance every frame. It is opaque nearer than
 * nearThreshold, invisible beyond farThreshold, and shaped by curve in between.
 */
using UnityEngine;

public class ButterflyBackground : MonoBehaviour {

    public AnimationCurve curve;
    private Material mat;
    public float nearThreshold = 2f;
    public float farThreshold = 4f;

    private Color color = Color.white;

    void Start() {
        // sharedMaterial is edited, so every renderer using this material fades together.
        mat = GetComponent<Renderer>().sharedMaterial;
    }

    // Update is called once per frame
    void Update() {
        var pos = transform.position;
        var camPos = Camera.main.transform.position;
        var dist = Vector3.Distance(pos, camPos);

        var alpha = 1.0f;

        if (dist < nearThreshold) {
            alpha = 1.0f;
        } else if (dist > farThreshold) {
            alpha = 0.0f;
        } else {
            // For example, near 2, far 4 and distance 3 give coordinate 0.5, and alpha becomes
            // curve at 0.5.
            var coordinate = Mathf.InverseLerp(nearThreshold, farThreshold, dist);
            alpha = curve.Evaluate(coordinate);
        }

        color.a = alpha;
        mat.color = color;
    }
}
