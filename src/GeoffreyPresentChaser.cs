/*
 * Walks the character toward points reported by the ground plane, working in parent-local space.
 * Each new point sets a target rotation, which the character slerps toward while its speed ramps
 * up. While Locked, the character stands still with animation speed 0. Touching a Present collects
 * it and triggers a jump, during which speed is reset to zero.
 */
using UnityEngine;

public class GeoffreyPresentChaser : MonoBehaviour
{
	public GroundPlane groundPlane;
	
	Vector3 targetPoint;
	Quaternion targetLookAt;
	
	Animator anim;
	
	float speed;
	
	public bool Locked
	{
		get;
		set;
	}
	
	void Start()
	{
		anim = GetComponent<Animator>();
		groundPlane.GroundPlaneHit += HandleGroundPlaneHit;
	}	
	
	public void ResetGeoffrey()
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		speed = 0;
		targetPoint = Vector3.zero;
		targetLookAt = transform.localRotation;
		
		// After a reset the character stays locked, and taps are ignored until some caller sets
		// Locked to false.
		Locked = true;
	}
	

	void HandleGroundPlaneHit( Vector3 pnt )
	{
		if( Locked )
			return;
		
		targetPoint = pnt;
		targetLookAt = Quaternion.LookRotation( targetPoint - transform.localPosition );
	}
	
	void Update()
	{
		if( Locked )
		{
			anim.SetFloat( "speed", 0 );
			return;
		}	
		
		Vector3 mp = transform.localPosition;
		
		Vector3 tp = targetPoint - mp;
		
		float d = tp.magnitude;
		
		// The current facing is rebuilt in parent space so it can be compared with targetLookAt,
		// which is also parent-local.
		Quaternion current = Quaternion.LookRotation( transform.parent.InverseTransformDirection( transform.forward ) );
		
		transform.localRotation = Quaternion.Slerp( current, targetLookAt, 5 * Time.deltaTime );
		
		float wd = speed * Time.deltaTime;
		
		// Clamping the step to the remaining distance prevents overshoot. For example, at speed 1
		// and 60 fps the step is about 0.0167, so within that distance the character lands exactly
		// on the target.
		if( wd > d )
			wd = d;
		
		if( anim.GetCurrentAnimatorStateInfo( 0 ).shortNameHash == Animator.StringToHash( "jump" ) )
		{
			speed = 0;
		}
		
		if( d > 0.01f )
		{
			// Speed rises 0.1 per frame, regardless of frame time, so it reaches 1 after ten
			// moving frames.
			speed = Mathf.MoveTowards( speed, 1, 0.1f );

			
			Vector3 tn = tp.normalized;
			
			Vector3 mv = tn * wd;
			
			transform.localPosition += mv;
		}
		else
			speed = 0;
		
		anim.SetFloat( "speed", speed );
	}
	
	
	void OnTriggerEnter( Collider other )
	{
		Present p = other.gameObject.GetComponent<Present>();
		
		if( p == null )
			return;
		
		p.PickedUp();
		
		anim.SetTrigger( "jump" );
		

		
	}
	
}
