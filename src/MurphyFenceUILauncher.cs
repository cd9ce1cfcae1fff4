/*
 * Instantiates the game UI prefab at start as a child of this object, resetting its local scale,
 * position and rotation.
 */
using UnityEngine;

public class MurphyFenceUILauncher : MonoBehaviour {

	public GameObject gameUIPrefab;
	
	void Start () {
		GameObject go = Instantiate(gameUIPrefab) as GameObject;
		go.transform.parent = this.transform;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
	}
	
}
