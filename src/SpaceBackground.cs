/*
 * Scrolls the background texture vertically in proportion to vehicle speed, wrapping the offset
 * back below 1.
 */
using UnityEngine;

public class SpaceBackground : MonoBehaviour {
	public RickySpaceGame game;
	private Vector2 offset;
	private float y;

	void Update () {
		y += 0.1f * Time.deltaTime * game.vehicle.Speed;

		if (y > 1f) {
			y--;
		}
		offset = new Vector2(0, y);
		GetComponent<Renderer>().sharedMaterial.SetTextureOffset("_MainTex", offset);
	}
}
