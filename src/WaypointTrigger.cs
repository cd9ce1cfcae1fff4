/*
 * When a collider carrying Testing enters, hands that script this waypoint's p1 and p2 line.
 */
using UnityEngine;

public class WaypointTrigger : MonoBehaviour {

	public Transform p1;
	public Transform p2;

	void OnTriggerEnter (Collider col) {
		// The cast yields null for other colliders, so they are ignored.
		if (col.gameObject.GetComponent("Testing") as Testing) {
			Testing testingScript = col.gameObject.GetComponent("Testing")as Testing;
			testingScript.p1 = p1;
			testingScript.p2 = p2;
		}
	}

}
