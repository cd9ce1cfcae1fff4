/*
 * Each frame, a live lantern moves toward negative world z at vehicle speed times its own speed,
 * until the range check destroys it.
 */
using UnityEngine;

public class Lantern : CarnevaleEntity
{
	private Vector3 movementDir = new Vector3(0f, 0f, -1f);

	// Use this for initialization
	void Start ()
	{
		alive = true;
	}

	void Update()
	{
		if(alive)
		{
			transform.Translate(movementDir * Time.deltaTime * game.vehicle.Speed * speed, Space.World);
			
			CheckOutOfRange();
		}
	}
}
