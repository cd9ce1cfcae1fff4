/*
 * Each frame, moves the object by a sine-wave offset on each axis, so it drifts back and forth
 * around its start point.
 */
using UnityEngine;

public class RandomPosition : MonoBehaviour
{
	private float rangeX;
	private float rangeY;
	private float rangeZ;
	public int fps = 30;
	public float x = 1;
	public float y = 2;
	public float z = 3;

	void Start ()
	{
		// A random phase for each axis keeps separate instances out of step.
		rangeX = Random.Range(0f, x);
		rangeY = Random.Range(0f, y);
		rangeZ = Random.Range(0f, z);
	}
	// Update is called once per frame
	void Update ()
	{
		// Scaling by deltaTime makes the motion independent of frame rate; x, y and z set how far
		// each axis swings.
		Vector3 fly = new Vector3(Time.deltaTime * Mathf.Sin(Time.time + rangeX) * x,
			Time.deltaTime * Mathf.Sin(Time.time + rangeY) * y,
			Time.deltaTime * Mathf.Sin(Time.time + rangeZ) * z);
		transform.position += fly;
	}
}
