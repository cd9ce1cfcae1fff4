/*
 * Spins a present from a random starting yaw. The spin decays from 5 degrees per frame to 0 over
 * one second. Picking it up disables its collider and notifies the owner.
 */
using UnityEngine;

public class Present : MonoBehaviour
{
	float r;
	
	public PresentChaseGame owner;
	
	void Start ()
	{
		transform.localEulerAngles = new Vector3( 0, UnityEngine.Random.Range( 0.0f, 45.0f ), 0 );
		r = 5;
	}
	
	
	void Update ()
	{
		r = Mathf.Clamp( r - Time.deltaTime * 5, 0, 5 );
		
		transform.Rotate( 0, r, 0 );
	}
	
	public void PickedUp()
	{
		GetComponent<BoxCollider>().enabled = false;
		owner.HandlePresentCollected( this );
	}
	
}
