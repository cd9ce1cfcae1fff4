/*
 * Turns a sailboat when the player clicks this object: OnMouseDown computes two yaw angles and
 * restarts BoatMover. BoatMover first turns the boat to face 0 or 180 degrees, then swings
 * sailboatRotation toward the clicked direction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SailboatInteraction : MonoBehaviour {
    public GameObject sailboat;
    public GameObject sailboatRotation;
    float hitAngle;
    float boatAngle;
    float lookAngle;
    Coroutine boatMoverCoroutine;
    
    IEnumerator BoatMover() {
        Quaternion sailboatTargetRotation = Quaternion.AngleAxis(lookAngle, Vector3.up);
        Quaternion sbr2 = Quaternion.AngleAxis(hitAngle, Vector3.up);
        
        if (Mathf.Abs(Quaternion.Angle(sailboatTargetRotation, sailboat.transform.localRotation)) > 1) {
            TweenRotation.Begin(sailboat, 2.5f, sailboatTargetRotation).method = UITweener.Method.EaseInOut;

            // Waits 1.5 s of the 2.5 s tween, so the second turn starts during its last second.
            yield return new WaitForSeconds(2.5f - 1f);
        }

        while (Mathf.Abs(Quaternion.Angle(sbr2, sailboatRotation.transform.rotation)) > 1) {
            // Turns at 25 degrees per second, so a 90 degree gap takes about 3.6 s.
            sailboatRotation.transform.rotation = Quaternion.RotateTowards(sailboatRotation.transform.rotation, sbr2, Time.deltaTime * 25f);
            yield return new WaitForEndOfFrame();
        }
    }

    void OnMouseDown()
    {
        RaycastHit cast;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        if (Physics.Raycast(ray, out cast, 100)) {
            if (cast.collider.gameObject == this.gameObject) {
                hitAngle = Quaternion.FromToRotation(new Vector3(1, 0, 0), cast.point.normalized).eulerAngles.y;
                boatAngle = Quaternion.FromToRotation(new Vector3(1, 0, 0), sailboat.transform.position.normalized).eulerAngles.y;

                // Picks a side from the signed gap: a hit yaw of 30 and a boat yaw of 80 give +50,
                // so 0; swapped, they give -50, so 180.
                lookAngle = Mathf.DeltaAngle(hitAngle, boatAngle) > 0 ? 0 : 180;

                if (boatMoverCoroutine != null) StopCoroutine(boatMoverCoroutine);
                boatMoverCoroutine = StartCoroutine(BoatMover());
            }
        }
	}
}
