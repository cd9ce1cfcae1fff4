/*
 * Controls the rocket the player taps. Touches from a RocketTouchHandler child are forwarded to
 * the scene, which decides whether to launch or to toggle the comparison view. Layer-0 Animator
 * state names drive the rest: Launched becomes true only once flying_in_space is reached, the hand
 * hint shows only in the watching states, and mode changes are sent as triggers. Engine audio
 * fades toward a per-mode volume every frame, and a launch plays a one-shot start clip before a
 * looping one.
 */
using UnityEngine;
using System.Collections;

public class SpaceComparisonRocket : MonoBehaviour {
	public SpaceComparisonScene scene;

	Animator anim;

	bool touchTrigger;

	public ParticleSystem rocketLaunchSmokeParticles;
	public ParticleSystem rocketFlameParticles;

	public bool Launched {get; private set;}
	bool launching;

	// Hand Indicator
	public SpaceComparisonHandIndicator handIndicator;
	bool showHandIndicator = true;

	// Audio
	public AudioClip rocketStartSound;
	public AudioClip rocketLoopSound;
	AudioSource rocketAudioSource;
	public AudioClip showSpaceObjectsSound;
	public AudioClip showFamiliarObjectsSound;
	float rocketTargetVolume;
	public float rocketVolumeWhenFlyingInSpace = 0.5f;
	public float rocketVolumeWhenWatching = 0.1f;

	void Awake () {
		anim = GetComponent<Animator>();

		// The true argument also finds the handler when its object is inactive.
		GetComponentInChildren<RocketTouchHandler>(true).OnTouch += OnRocketTouched;

		// Short flame lifetime while idle; Launch raises it to 0.3 and ResetLaunch sets it back.
		rocketFlameParticles.startLifetime = 0.1f;

		rocketTargetVolume = rocketVolumeWhenFlyingInSpace;
		rocketAudioSource = GetComponent<AudioSource>();
	}
	
	void Update () {
		handIndicator.HandVisible = IsWatchingComparisonOrQuiz() && showHandIndicator;

		// Volume changes by at most 0.5 per second, so going from 0.5 to 0.1 takes 0.8 seconds.
		rocketAudioSource.volume = Mathf.MoveTowards(rocketAudioSource.volume, rocketTargetVolume, Time.deltaTime*0.5f);
	}

	void OnRocketTouched() {
		if (IsWatchingComparisonOrQuiz()) {
			// Once the player has touched the rocket while watching, the hand hint stays hidden.
			showHandIndicator = false;
		}
		Debug.Log("Rocket touched!");

		touchTrigger = true;

		scene.RocketTouched();
	}

	IEnumerator WaitForTouch() {
		touchTrigger = false;
		// Clears the flag first, so the coroutine ends on the first touch after it starts.
		while (!touchTrigger) {
			yield return new WaitForEndOfFrame();
		}
	}

	public bool IsFlyingInSpace() {
		return anim.GetCurrentAnimatorStateInfo(0).IsName("flying_in_space");
	}

	public bool IsWatchingComparisonOrQuiz() {
		//Don't show arrow in either of these cases, as we are just going to hide it for a moment anyway
		if (anim.GetNextAnimatorStateInfo(0).IsName("flying_in_space")) { //Will be in this state
			return false;
		}

		//We are currently in one of the watching states
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("idle_comparison_mode")) {
			return true;
		}
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("touch_reaction")) {
			return true;
		}
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("correct_reaction")) {
			return true;
		}

		return false;
	}

	public IEnumerator WaitForAnimationState(string state) {
		bool inNamedState = false;
		// Polls once per frame and still yields one more frame after the state is found.
		while(!inNamedState) {
			inNamedState = anim.GetCurrentAnimatorStateInfo(0).IsName(state);
			yield return new WaitForEndOfFrame();
		}
	}

	public void ResetLaunch() {
		Launched = false;
		launching = false;
		// With Launched and launching cleared, a touch in the intro can launch the rocket again.
		anim.SetTrigger("Start Intro");
		rocketFlameParticles.startLifetime = 0.1f;
	}

	public void Launch() {
		// Launched only becomes true once the animator reaches flying_in_space; a launch already
		// under way ignores further calls, so touches in the meantime do not launch again.
		if (launching) {
			return;
		}
		launching = true;
		Launched = false;
		Debug.Log("Launching");
		anim.SetTrigger("Launch");

		rocketLaunchSmokeParticles.Play();
		rocketFlameParticles.startLifetime = 0.3f;

		StartCoroutine(LaunchSounds());

		StartCoroutine(WaitForLaunchComplete());

	}

	IEnumerator LaunchSounds() {

		rocketAudioSource.clip = rocketStartSound;
		rocketAudioSource.loop = false;
		rocketAudioSource.Play();

		// The loop clip starts once the start clip's length has elapsed.
		yield return new WaitForSeconds(rocketAudioSource.clip.length);

		rocketAudioSource.clip = rocketLoopSound;
		rocketAudioSource.loop = true;
		rocketAudioSource.Play();
	}

	IEnumerator WaitForLaunchComplete() {
		yield return StartCoroutine(WaitForAnimationState("flying_in_space"));
		Launched = true;
		launching = false;
	}

	public IEnumerator WaitForFlying() {
		yield return StartCoroutine(WaitForAnimationState("flying_in_space"));
	}

	public void EnterComparisonMode() {
		// Ignore if we are in the required mode Idle
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("idle_comparison_mode") && !anim.IsInTransition(0)) {
			return;
		}

		//Ignore if in currently animating to/from idle for whatever reason
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("touch_reaction")) {
			return;
		}
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("correct_reaction")) {
			return;
		}

		anim.SetTrigger("Start Comparison Mode");
		rocketTargetVolume = rocketVolumeWhenWatching;
	}

	public void EnterSpaceFlightMode() {
		anim.SetTrigger("Start Flying In Space");
		rocketTargetVolume = rocketVolumeWhenFlyingInSpace;
	}

	public void DoTouchReaction(bool showingSpaceObjects) {
		// Touches outside the idle watching state play no reaction and no sound.
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("idle_comparison_mode")) {
			anim.SetTrigger("Do Touch Reaction");
			NGUITools.PlaySound(showingSpaceObjects ? showSpaceObjectsSound : showFamiliarObjectsSound);
		}
	}
}
