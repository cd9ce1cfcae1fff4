/*
 * Watches for the bumblebee entering this trigger and reports it to the minigame, which ends the
 * round as a win.
 */
using UnityEngine;

namespace Bumblebee {
	public class BeachFinishArea : MonoBehaviour {
		BeachBumblebee bee;
		void Start() {
			bee = GameObject.FindObjectOfType<BeachBumblebee>();
		}

		void OnTriggerEnter(Collider other) {
			if(other.gameObject == bee.gameObject)
				GameObject.FindObjectOfType<BeachMinigame>().ReachedFinish();
		}
	}
}
