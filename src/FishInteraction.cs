/*
 * When a touch ray hits fishTouchPoint, fires the fish's Jump animation trigger, at most once
 * every five seconds.
 */
using UnityEngine;

public class FishInteraction : MonoBehaviour {
    public Animator fishAnim;
    public GameObject fishTouchPoint;
    float lastJumpTime;

    void Update() {

    }

    void QuiverTouchEvent(Vector2 touchPos) {
        Ray ray = Camera.main.ScreenPointToRay(touchPos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default"))) {
            GameObject target = hit.collider.gameObject;
            if (target == fishTouchPoint) {
                float now = Time.timeSinceLevelLoad;

                // lastJumpTime starts at zero, so the first jump can only happen five seconds
                // after level load.
                if (now - this.lastJumpTime > 5.0f) {
                    fishAnim.SetTrigger("Jump");
                    lastJumpTime = Time.timeSinceLevelLoad;
                }
            }
        }
    }
}
