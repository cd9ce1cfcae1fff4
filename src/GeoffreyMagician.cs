/*
 * Raises MagicianTouched when a new touch's ray hits this object. When asked to do magic, it plays
 * the wave animation and the wand particles, then the attached audio half a second later.
 */
using UnityEngine;
using System.Collections;

public class GeoffreyMagician : MonoBehaviour
{

	public event System.Action MagicianTouched;
	
	Animator anim;
	
	public ParticleSystem wandParticles;
	
	void Start ()
	{
		anim = GetComponent<Animator>();
		

	}
	
	
	void Update ()
	{
		if( CheckTouch() && MagicianTouched != null )
			MagicianTouched();
	}
	
	public void DoMagic()
	{
		StartCoroutine( DoMagicRoutine() );
	}
	
	IEnumerator DoMagicRoutine()
	{
		anim.SetTrigger( "wave" );
		wandParticles.Play();
		yield return new WaitForSeconds( 0.5f );
		GetComponent<AudioSource>().Play();
	}
	
	bool CheckTouch( Ray ray )
	{
		RaycastHit hit;
		
		if( Physics.Raycast( ray, out hit, 1000 ) )
		{
			return hit.transform.gameObject == gameObject;
		}
		
		return false;
	}
	
	/// <summary>
	/// Only touches in their Began phase count, so a held finger fires the event once. The scan
	/// stops at the first touch that hits this object.
	/// </summary>
	bool CheckTouch()
	{
		for( int i = 0; i < Input.touchCount; ++i )
		{
			if( Input.GetTouch( i ).phase == TouchPhase.Began )
			{
				if( CheckTouch( Camera.main.ScreenPointToRay( Input.GetTouch(i).position ) ) )
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
}
