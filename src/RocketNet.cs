/*
 * Forwards trigger contacts on the net's collider to the rocket's catch handling.
 */
using UnityEngine;

public class RocketNet : MonoBehaviour {
	public Rocket rocket;


	void OnTriggerEnter(Collider other) {
		rocket.HandleNetHit(other);
	}
}
