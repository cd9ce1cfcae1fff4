/*
 * Each frame, keeps the object on the line through p1 and p2 in the x-z plane by solving for its x
 * from its current z.
 */
using UnityEngine;
 
public class Testing : MonoBehaviour {

	public Transform p1;
	public Transform p2;

	// Update is called once per frame
	void Update () {
		transform.position = new Vector3(New_X_Coordinate (),transform.position.y,transform.position.z);
	}

	float New_X_Coordinate ()
	{
		float zCurrent = transform.position.z;
		float xA = p1.position.x;
		float xB = p2.position.x;
		float zA = p1.position.z;
		float zB = p2.position.z;
		// Linear interpolation on z. For example, with p1 at x=0, z=0, p2 at x=10, z=20 and the
		// object at z=5, this gives 5/20*10+0 = 2.5.
		return (zCurrent - zA) / (zB - zA) * (xB - xA) + xA;
	}
}
