/*
 * Fades a splat's random pink tint out over a random 3–8 s lifetime, then destroys it.
 */
using UnityEngine;
using System;

public class Splat : MonoBehaviour
{


	private static readonly float MinLifeTime = 3f;
	private static readonly float MaxLifeTime = 8f;

	private float creationTime;
	private float lifeTime;
	private Color baseColor;

	void Start ()
	{
		baseColor = Color.Lerp (new Color (1, 0.43f, 1), new Color (1, 0.78f, 1), UnityEngine.Random.value);

		lifeTime = UnityEngine.Random.Range (MinLifeTime, MaxLifeTime);

		creationTime = Time.time;
	}
	
	// Update is called once per frame
	void Update ()
	{

		float age = (Time.time - creationTime) / lifeTime;

		if (age > 1) {
			Destroy (gameObject);

		} else {

			// Alpha falls from 0.75 to 0: with a 4 s lifetime, at 2 s age is 0.5 and alpha is
			// 0.375.
			float brightness = 0.75f - age * 0.75f;

			GetComponent <Renderer> ().material.color = new Color (baseColor.r, baseColor.g, baseColor.b, brightness);
		}


	}



}
