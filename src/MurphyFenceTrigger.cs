/*
 * Forwards every trigger entry on this collider to the assigned Murphy's HitSomething.
 */
using UnityEngine;

public class MurphyFenceTrigger : MonoBehaviour {

	public MurphyFenceMurphy murphy;

	void OnTriggerEnter (Collider other) {
		murphy.HitSomething(other);
	}
}
