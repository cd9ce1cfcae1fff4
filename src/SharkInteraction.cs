/*
 * Runs a timed tap: showing the indicator opens a window, setting fish Blend to 1 and clearing
 * eaten. A Default-layer tap on the shark point during that window sets Blend to 0, closes it and
 * marks eaten. BiteResult then plays the success or fail clip.
 */
using UnityEngine;

public class SharkInteraction : MonoBehaviour {
    public Animator fishAnim;
    public GameObject sharkTouchPoint;
    public GameObject touchIndicator;

    private bool indicatorActive;
    private bool eaten;

    public AudioClip successSound;
    public AudioClip failSound;

    public AudioSource biteAudioSource;

    // Use this for initialization
    void Start () {
        SetIndicatorActive(false);
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void Bite() {
        biteAudioSource.Play();
    }

    public void BiteResult() {
        NGUITools.PlaySound(eaten ? successSound : failSound);
    }

    public void SetIndicatorActive(bool active) {
        touchIndicator.SetActive(active);
        indicatorActive = active;

        // Clearing eaten on each opening keeps an earlier success from counting in the next round.
        if(active) {
            fishAnim.SetFloat("Blend", 1f);
            eaten = false;
        }
    }

    void QuiverTouchEvent(Vector2 touchPos) {
        Ray ray = Camera.main.ScreenPointToRay(touchPos);
        RaycastHit hit;
        if(Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default"))) {
            GameObject hitObj = hit.collider.gameObject;
            // Taps while the indicator is hidden are ignored, so only one success is recorded per
            // window.
            if(hitObj == sharkTouchPoint && indicatorActive) {
                fishAnim.SetFloat("Blend", 0f);
                SetIndicatorActive(false);
                eaten = true;
            }
        }
    }
}
