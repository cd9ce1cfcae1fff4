using UnityEngine;

public class CarnevaleEntity : Entity
{
	protected override void CheckOutOfRange ()
	{
		// Destroy when we get really far away from the mission.
		// Note that we don't need to deactivate (NGUITools) because
		// entities go away here and are spawned fresh in the background.

		if(transform.position.z < -5f)
			Destroy(gameObject);
	}
}
