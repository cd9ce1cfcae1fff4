/*
 * Rocks the ship in repeating cycles. Each cycle swings about a random axis toward +amount, back
 * toward -amount, then toward +amount, snaps to the original rotation, and picks a new axis and
 * amount. Clicking the ship while rocking fires cannon effects and sounds and plays a short fixed
 * roll about local forward. doRock pauses the idle rocking during that roll. Creaks play at random
 * 2 to 6 second intervals throughout.
 */
using UnityEngine;
using System.Collections;

public class PirateShip : MonoBehaviour {
	[Header("Cannons")]
	public ParticleSystem[] cannonPS;
	public AudioSource[] cannonAudioSources;
	public AudioClip[] cannonClips;

	/// <summary>
	/// Idle rocking state. rockAccum is the smoothed angle, rockLast is the angle already applied,
	/// and rockVel is SmoothDampAngle's velocity.
	/// </summary>
	private Vector3 rockAngle;
	private float rockDuration;
	private float rockAmount;
	private float rockStart;
	private float rockAccum;
	private float rockVel;
	private float rockLast;
	private Quaternion originalRot;

	[Header("Ship")]
	public Vector2 RockDurationRange = new Vector2(0.25f, 1f);
	public Vector2 RockAmountRange = new Vector2(2f, 5f);
	public bool doRock = true;
	public AudioSource creakAudio;
	public AudioClip[] creakClips;
	private float nextCreakTime;

	void OnEnable() {
		doRock = true;
		originalRot = transform.localRotation;
		// Both components lie in 0..360, so after normalizing, the axis points into the positive
		// x, positive z quadrant of the x-z plane.
		rockAngle = new Vector3(Random.Range(0f, 360f), 0f, Random.Range(0f, 360f)).normalized;
		// Duration takes the upper bound of RockDurationRange; only the amount is random.
		rockDuration = RockDurationRange.y;
		rockAmount = Random.Range(RockAmountRange.x, RockAmountRange.y);
		rockStart = Time.realtimeSinceStartup;
	}

	void OnMouseDown() {
		// doRock is false during a volley, so clicks are ignored until it ends.
		if(doRock)
			StartCoroutine(FireCannons());
	}

	IEnumerator FireCannons() {
		doRock = false;

		foreach(var p in cannonPS)
			p.Play();

		foreach(var a in cannonAudioSources)
			a.PlayOneShot(cannonClips[Random.Range(0, cannonClips.Length)]);

		float _rockStart = Time.realtimeSinceStartup;
		float _rockDuration = 0.1f;
		float _rockAccum = 0f;
		float _rockVel = 0f;
		float _rockAmount = 10f;
		float _rockLast = 0f;

		float timeStart = Time.realtimeSinceStartup;

		Quaternion originalRot = transform.localRotation;

		// Phases run 0 to d toward +10, d to 3d toward -10, then 3d to 4d back toward +10. With d
		// 0.1 that is 0.1 s, 0.2 s and 0.1 s. Rotating by accum minus last keeps the total applied
		// rotation equal to accum.
		while(Time.realtimeSinceStartup - _rockStart < _rockDuration) {
			_rockAccum = Mathf.SmoothDampAngle(_rockAccum, _rockAmount, ref _rockVel, _rockDuration);
			transform.Rotate(Vector3.forward, _rockAccum - _rockLast);
			_rockLast = _rockAccum;
			yield return new WaitForEndOfFrame();
		}
		while(Time.realtimeSinceStartup - _rockStart < _rockDuration * 3f) {
			_rockAccum = Mathf.SmoothDampAngle(_rockAccum, -_rockAmount, ref _rockVel, _rockDuration);
			transform.Rotate(Vector3.forward, _rockAccum - _rockLast);
			_rockLast = _rockAccum;
			yield return new WaitForEndOfFrame();
		}
		while(Time.realtimeSinceStartup - _rockStart < _rockDuration * 4f) {
			_rockAccum = Mathf.SmoothDampAngle(_rockAccum, _rockAmount, ref _rockVel, _rockDuration);
			transform.Rotate(Vector3.forward, _rockAccum - _rockLast);
			_rockLast = _rockAccum;
			yield return new WaitForEndOfFrame();
		}

		// Snaps back to the rotation captured when the volley began, dropping any residual roll.
		transform.localRotation = originalRot;

		float timeEnd = Time.realtimeSinceStartup;

		// Shifts the idle cycle start by the volley's length, so idle rocking resumes in the phase
		// it was in.
		rockStart += timeEnd - timeStart;

		doRock = true;

		yield break;
	}

	void Update() {
		if(doRock) {
			// Same three phases as the volley. For example, with rockDuration 1 it eases for 0 to
			// 1 s, 1 to 3 s and 3 to 4 s, then starts a new cycle.
			if(Time.realtimeSinceStartup - rockStart < rockDuration) {
				rockAccum = Mathf.SmoothDampAngle(rockAccum, rockAmount, ref rockVel, rockDuration);
				transform.Rotate(rockAngle, rockAccum - rockLast);
				rockLast = rockAccum;
			} else if(Time.realtimeSinceStartup - rockStart < rockDuration * 3f) {
				rockAccum = Mathf.SmoothDampAngle(rockAccum, -rockAmount, ref rockVel, rockDuration);
				transform.Rotate(rockAngle, rockAccum - rockLast);
				rockLast = rockAccum;
			} else if(Time.realtimeSinceStartup - rockStart < rockDuration * 4f) {
				rockAccum = Mathf.SmoothDampAngle(rockAccum, rockAmount, ref rockVel, rockDuration);
				transform.Rotate(rockAngle, rockAccum - rockLast);
				rockLast = rockAccum;
			} else {
				// Restores the rotation saved in OnEnable before the new axis and amount take
				// over.
				transform.localRotation = originalRot;

				rockAngle = new Vector3(Random.Range(0f, 360f), 0f, Random.Range(0f, 360f)).normalized;
				rockDuration = RockDurationRange.y;
				rockAmount = Random.Range(RockAmountRange.x, RockAmountRange.y);
				rockStart = Time.realtimeSinceStartup;
			}
		}

		//make a creaking sound?
		if(Time.timeSinceLevelLoad > nextCreakTime) {
			creakAudio.PlayOneShot(creakClips[Random.Range(0, creakClips.Length)]);
			nextCreakTime = Time.timeSinceLevelLoad + Random.Range(2f, 6f);
		}
	}
}
