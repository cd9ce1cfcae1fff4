/*
 * Moves the object between two lanes at local x 0.2 and -0.2, starting in the 0.2 lane; each click
 * flips the lane, and every frame it slides toward the target while turning to face it.
 */
using UnityEngine;

public class Bus : MonoBehaviour
{
	Vector3 targetPosition;
	bool inLeftLane;

	// Use this for initialization
	void Start ()
	{
		SetLane(true);
		transform.localPosition = targetPosition;
	}

	void SetLane( bool left )
	{
		inLeftLane = left;
		// Keeps the current z, so only the sideways position changes.
		targetPosition = new Vector3( inLeftLane ? 0.2f : -0.2f, 0f, transform.localPosition.z );
	}
	
	// Update is called once per frame
	void Update ()
	{
		transform.localPosition = Vector3.MoveTowards( transform.localPosition, targetPosition, Time.deltaTime * 0.5f );

		Vector3 dir = targetPosition - transform.localPosition;
		Vector3 dirNormalized = dir.normalized;

		Quaternion rot = Quaternion.LookRotation( dirNormalized );

		transform.localRotation = Quaternion.RotateTowards( transform.localRotation, rot, Time.deltaTime * 25.0f );
	}

	void OnMouseDown()
	{
		SetLane( !inLeftLane );
	}
}
