/*
 * Turns the halo to face the main camera on every frame, after updates.
 */
using UnityEngine;

public class SpaceComparisonSunHalo : MonoBehaviour {
	void LateUpdate() {
		transform.LookAt(Camera.main.transform, Camera.main.transform.up);
	}
}
