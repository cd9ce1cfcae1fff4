/*
 * Moves a street light along -z at 0.75 units per second, wrapping from -1.5 back to 1.5, and
 * fades it in near z 0: fully visible within 0.75 and hidden beyond 0.85. Its colour and light
 * follow the bus scene's headlights, yellow and lit when on, grey and unlit when off.
 */
using UnityEngine;

public class StreetLight : MonoBehaviour
{
	BusScene scene;

	Light light;
	Renderer renderer;
	public float xOffset = 0.5f;

	// Use this for initialization
	void Start ()
	{
		scene = GameObject.FindObjectOfType<BusScene> ();
		light = GetComponentInChildren<Light> ();
		renderer = GetComponent<Renderer> ();

		transform.localPosition = new Vector3(xOffset, 0, startOffset);
	}

	public float startOffset = -1f;
	Vector3 movementDir = new Vector3(0, 0, -1.5f);

	const float fadeMin = 0.75f;
	const float fadeMin2 = 0.85f;


	// Update is called once per frame
	void Update ()
	{
		transform.localPosition += movementDir * Time.deltaTime * 0.5f;

		float distance = Mathf.Abs(transform.localPosition.z);

		float a = Mathf.Clamp01( Mathf.InverseLerp(fadeMin2, fadeMin, distance ) );

		bool on = scene.headLightsOn;

		renderer.material.color = on ? new Color(1, 1, 0, a) : new Color(0.7f, 0.7f, 0.7f, a);
		light.intensity = a * (on ? 0.75f : 0);

		if (transform.localPosition.z < -1.5f)
        {
			transform.localPosition = new Vector3(xOffset, 0, 1.5f);
		}
	}
}
