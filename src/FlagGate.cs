using UnityEngine;

public class FlagGate : CarnevaleEntity
{
	private Vector3 movementDir = new Vector3(0f, 0f, -1f);
	public Collider successCollider;

	// Use this for initialization
	void Start ()
	{
		alive = true;
	}

	/// <summary>
	/// True only when the last collider recorded for this gate is the middle one. False if either
	/// is unassigned.
	/// </summary>
	public bool PassedThrough()
	{
		// Check to see if we hit the specific middle (that's the success) collider.
		if(successCollider == null || lastHitCollider == null)
			return false;

		return (lastHitCollider == successCollider);
	}

	void Update()
	{
		if(alive)
		{
			// Movement scales with vehicle speed, so gates halt when the vehicle speed is zero.
			transform.Translate(movementDir * Time.deltaTime * game.vehicle.Speed * speed, Space.World);

			CheckOutOfRange();
		}
	}
}
