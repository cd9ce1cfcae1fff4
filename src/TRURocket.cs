/*
 * Plays one rocket's launch. After a random 0 to 1 s delay it triggers the launch animation with
 * the fuse sound and particles. The whoosh and smoke follow 1.2 s later, and the boom and a new
 * fireworks instance 2 s after that. The animation is reset one second later.
 */
using UnityEngine;
using System.Collections;

public class TRURocket : MonoBehaviour
{

	Animator anim;
	AudioSource audio;

	// For editing in scene
	public AudioClip fuseClip;
	public AudioClip whooshClip;
	public AudioClip boomClip;

	public ParticleSystem fuseParticles;
	public ParticleSystem smokeParticles;

	public GameObject fireworksPrefab;
	public GameObject fireworksHolder;
	public GameObject fireworksSpawnTarget;

	void Start()
	{
		anim = GetComponent<Animator>();
		audio = GetComponent<AudioSource>();
	}

	void Update()
	{

	}

	public void Launch()
	{
		StartCoroutine( LaunchSequence() );
	}

	IEnumerator LaunchSequence()
	{
		// The random delay staggers rockets that are launched in the same frame.
		yield return new WaitForSeconds( UnityEngine.Random.Range( 0.0f, 1.0f ) );

		anim.SetTrigger( "launch" );

		audio.PlayOneShot( fuseClip, 0.4f );

		fuseParticles.Play();

		yield return new WaitForSeconds( 1.2f );

		audio.PlayOneShot( whooshClip );

		if( smokeParticles != null )
			smokeParticles.Play();

		yield return new WaitForSeconds( 2.0f );

		audio.PlayOneShot( boomClip );


		GameObject fireworksInstance = GameObject.Instantiate( fireworksPrefab ) as GameObject;

		// The fireworks instance is parented under the holder but placed at the spawn target's
		// world position.
		fireworksInstance.transform.parent = fireworksHolder.transform;
		fireworksInstance.transform.position = fireworksSpawnTarget.transform.position;

		yield return new WaitForSeconds( 1.0f );

		anim.SetTrigger( "reset" );



	}
}
