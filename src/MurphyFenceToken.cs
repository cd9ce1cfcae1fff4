/*
 * Spins a collectable token's model at 120 degrees per second and bobs it on a 0.1-high sine wave
 * with a random per-token phase. Any trigger entry plays its clip at its position and destroys it.
 */
using UnityEngine;

public class MurphyFenceToken : MonoBehaviour {

	public GameObject tokenModelGO;

	private float randomOffset;

	public AudioClip collectionClip;


	// Use this for initialization
	void Start () {
		randomOffset = Random.value * 100;

		tokenModelGO.transform.Rotate(0, Random.value * 360, 0);
	}
	
	// Update is called once per frame
	void Update () {
		tokenModelGO.transform.Rotate(0.0f, 120 * Time.deltaTime, 0.0f, Space.Self);

		tokenModelGO.transform.localPosition = new Vector3(0.0f, Mathf.Sin(randomOffset + Time.timeSinceLevelLoad * 5) * 0.1f, 0.0f);
	}

	void OnTriggerEnter (Collider other) {
		AudioSource.PlayClipAtPoint(collectionClip, this.transform.position);
		Destroy(this.gameObject);
	}
}
