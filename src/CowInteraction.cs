/*
 * When a touch ray hits cowTouchPoint, plays the cow's Jump trigger and a random moo there, at
 * most once every two seconds.
 */
using UnityEngine;

public class CowInteraction : MonoBehaviour {
    public Animator cowAnim;
    public GameObject cowTouchPoint;
    /// <summary>
    /// Starts at zero, so touches in the first two seconds after level load are ignored.
    /// </summary>
    float lastJumpTime;

    public AudioClip[] mooClips;

    void Update() {

    }

    void QuiverTouchEvent(Vector2 touchPos) {
        Ray ray = Camera.main.ScreenPointToRay(touchPos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default"))) {
            GameObject target = hit.collider.gameObject;
            if (target == cowTouchPoint) {
                float now = Time.timeSinceLevelLoad;

                if (now - this.lastJumpTime > 2.0f) {
                    cowAnim.SetTrigger("Jump");
                    // Integer Random.Range excludes its upper bound, so any index it returns is
                    // valid, but mooClips must not be empty.
                    AudioSource.PlayClipAtPoint(mooClips[Random.Range(0, mooClips.Length)], cowTouchPoint.transform.position);
                    lastJumpTime = Time.timeSinceLevelLoad;
                }
            }
        }
    }
}
