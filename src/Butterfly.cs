/*
 * Makes the butterfly take a short flight when a touch ray hits it. QuiverTouchEvent starts
 * Flight, which switches on the flying animation and wing sound. Flight then chains five FlyTo
 * hops to random points around a fixed local start point, flies back and returns to idle. The
 * flying flag stays set for the whole flight plus a two-second rest, so touches during that time
 * are ignored. FlyToX is a second mover driven by iTween, which waits for the FlyToComplete
 * callback.
 */
using UnityEngine;
using System.Collections;

public class Butterfly : MonoBehaviour {

    public Animator butterflyAnim;
    /// <summary>
    /// Fetched in Start, so FlyAnimation and IdleAnimation need Start to have run first.
    /// </summary>
    AudioSource wingsSound;

    bool flying = false;
    bool movingToPosition = false;

    void FlyAnimation() {
        butterflyAnim.SetBool("Flying", true);
        wingsSound.Play();
    }

    void IdleAnimation() {
        butterflyAnim.SetBool("Flying", false);
        wingsSound.Stop();
    }

	// Use this for initialization
	void Start () {
        wingsSound = GetComponent<AudioSource>();
        IdleAnimation();
    }
	
	/// <summary>
	/// iTween calls this by name from the oncomplete entry in FlyToX, which ends that coroutine's
	/// wait loop.
	/// </summary>
	void FlyToComplete() {
        Debug.Log("Fly to complete");
        movingToPosition = false;
    }

    IEnumerator FlyToX(Vector3 position) {
        movingToPosition = true;
        System.Collections.Hashtable hash = new System.Collections.Hashtable();
        hash.Add("position", position);
        hash.Add("speed", 0.5f);
        hash.Add("easetype", iTween.EaseType.easeInOutCubic);
        hash.Add("looptype", iTween.LoopType.none);
        hash.Add("oncomplete", "FlyToComplete");
        hash.Add("islocal", true);
        hash.Add("orienttopath", true);
        iTween.MoveTo(gameObject, hash);
        while (movingToPosition) {
            Debug.Log(string.Format("Moving to position: {0} {1} {2}", position.x, position.y, position.z));
            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator FlyTo(Vector3 position, bool hover) {
        Debug.Log("flying to: " + position.x + ", " + position.y + ", " + position.z);

        // position is in the parent's local space, so this needs a parent transform.
        var worldPosition = transform.parent.TransformPoint(position);

        var rotateSpeed = 1f;
        var finishTolerance = 1f;

        // diff points from the target back to the butterfly, so LookRotation aims the forward axis
        // away from the target. The turn ends when forward is within 1 degree of diff.
        var diff = -(worldPosition - transform.position);
        var lastRotation = transform.rotation;

        var turning = true;

        while (turning) {
            if (diff != Vector3.zero && diff.sqrMagnitude > 0f) {
                var desiredRotation = Quaternion.LookRotation(diff, Vector3.up);
                // Slerp with rotateSpeed * deltaTime covers a frame-scaled fraction of the
                // remaining angle each frame, so the turn slows as it nears the goal.
                lastRotation = Quaternion.Slerp(lastRotation, desiredRotation, rotateSpeed * Time.deltaTime);
                transform.rotation = lastRotation;
            }

            var angle = Vector3.Angle(diff, transform.forward);
            if (Mathf.Abs(angle) <= finishTolerance) {
                turning = false;
            }

            yield return new WaitForEndOfFrame();
        }

        bool moving = true;
        while (moving) {
            // Moves in a straight line at 0.4 units per second without rotating, and stops within
            // 0.01 of the target.
            transform.position = Vector3.MoveTowards(transform.position, worldPosition, Time.deltaTime * 0.4f);
            diff = worldPosition - transform.position;
            if (diff.magnitude < 0.01f) moving = false;
            yield return new WaitForEndOfFrame();
        }
     
        if (hover) {
            // For example, twistSpeed 50 and duration 1 spin the butterfly about 50 degrees around
            // its own up axis.
            var twistSpeed = Random.Range(-100.0f, 100.0f);
            var duration = Random.Range(0.25f, 2f);
            var endTime = Time.timeSinceLevelLoad + duration;

            while (endTime > Time.timeSinceLevelLoad) {
                transform.Rotate(0, twistSpeed * Time.deltaTime, 0, Space.Self);
                yield return new WaitForEndOfFrame();
            }
        }
    }

    IEnumerator Flight() {
        flying = true;
        Vector3 startPosition = new Vector3(0.0f, 1.284f, 0.0f);
        FlyAnimation();
        {
            int jumps = 0;
            while (jumps < 5) {
                Debug.Log("Jump " + jumps);
                // Targets are 0.5 to 1 unit above the start point and within 0.7 on x and z, in
                // parent-local space.
                Vector3 targetPosition = startPosition + new Vector3(Random.Range(-0.7f, 0.7f), Random.Range(0.5f, 1f), Random.Range(-0.7f, 0.7f));
                yield return StartCoroutine(FlyTo(targetPosition, true));
                jumps++;
            }
        }
        yield return StartCoroutine(FlyTo(startPosition, false));
        IdleAnimation();
        yield return new WaitForSeconds(2.0f);
        flying = false;
    }

    void QuiverTouchEvent(Vector2 touchPos) {
        Ray ray = Camera.main.ScreenPointToRay(touchPos);
        RaycastHit hit;
        // Only colliders on the layer named Default are hit, and only the butterfly's own collider
        // starts a flight.
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default"))) {
            GameObject target = hit.collider.gameObject;
            if (target == gameObject && !flying) {
                StartCoroutine(Flight());
            }
        }
    }
}
