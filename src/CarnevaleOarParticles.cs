using UnityEngine;

public class CarnevaleOarParticles : MonoBehaviour
{
	private ParticleSystem particles;
	private Vector3 positionLastFrame;

	void Start()
	{
		particles = GetComponent<ParticleSystem>();
	}

	/// <summary>
	/// Plays once per crossing from above y = 0 to below. positionLastFrame starts at zero, so the
	/// first frame never triggers.
	/// </summary>
	void LateUpdate()
	{

		// We play particles when we go from above y = 0 to below.
		// The positionLastFrame allows us to check what was happening the frame before,
		// and not to play particles every single frame below y = 0.
		if(positionLastFrame.y > 0f)
		{
			if(transform.position.y < 0f)
				particles.Play();
		}

		positionLastFrame = transform.position;
	}
}
