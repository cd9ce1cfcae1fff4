/*
 * Gives the dragonfly a touch-triggered flight like the butterfly's, but iTween does the movement.
 * Flight makes five hops to random local points, pausing two seconds after each, then returns to
 * its starting point and idles. FlyTo starts an iTween move and waits until iTween calls
 * FlyToComplete, which clears movingToPosition.
 */
using UnityEngine;
using System.Collections;

public class Dragonfly : MonoBehaviour {

    Animator dragonflyAnim;
    AudioSource wingsSound;

    bool flying = false;
    bool movingToPosition = false;

    void FlyAnimation() {
        dragonflyAnim.SetBool("Flying", true);
        wingsSound.Play();
    }

    void IdleAnimation() {
        dragonflyAnim.SetBool("Flying", false);
        wingsSound.Stop();
    }

    // Use this for initialization
    void Start() {
        // The Animator and AudioSource come from this GameObject and are set only here, so the
        // animation helpers need Start to have run.
        dragonflyAnim = GetComponent<Animator>();
        wingsSound = GetComponent<AudioSource>();
        IdleAnimation();
        
    }

    // Update is called once per frame
    void Update() {

    }

    void FlyToComplete() {
        movingToPosition = false;
    }

    IEnumerator FlyTo(Vector3 position) {
        movingToPosition = true;
        System.Collections.Hashtable hash = new System.Collections.Hashtable();
        hash.Add("position", position);
        hash.Add("speed", 0.5f);
        hash.Add("easetype", iTween.EaseType.easeInOutCubic);
        hash.Add("looptype", iTween.LoopType.none);
        hash.Add("oncomplete", "FlyToComplete");
        // islocal makes the target a parent-local position, and orienttopath turns the dragonfly
        // along its path.
        hash.Add("islocal", true);
        hash.Add("orienttopath", true);
        iTween.MoveTo(gameObject, hash);
        while (movingToPosition) {
            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator Flight() {
        flying = true;
        // The current local position is remembered so the final hop returns the dragonfly there.
        Vector3 startPosition = transform.localPosition;
        FlyAnimation();
        {
            int jumps = 0;
            while (jumps < 5) {
                // Targets are absolute local points within 0.3 on x and z and 0.5 to 1 up, not
                // offsets from the start.
                Vector3 targetPosition = new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0.5f, 1f), Random.Range(-0.3f, 0.3f));
                yield return StartCoroutine(FlyTo(targetPosition));
                yield return new WaitForSeconds(2.0f);
                jumps++;
            }
        }
        yield return StartCoroutine(FlyTo(startPosition));
        IdleAnimation();
        yield return new WaitForSeconds(2.0f);
        flying = false;
    }

    void QuiverTouchEvent(Vector2 touchPos) {
        Ray ray = Camera.main.ScreenPointToRay(touchPos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default"))) {
            GameObject target = hit.collider.gameObject;
            if (target == gameObject && !flying) {
                StartCoroutine(Flight());
            }
        }
    }
}
