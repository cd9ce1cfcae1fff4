/*
 * Coordinates the three parts of the scene: an intro where the rocket launches and asteroids
 * stream past, a step-by-step size comparison, and a size-ordering quiz. LinkUI is the entry
 * point; it resets the rocket and enters the intro. GoToPart activates the matching part object,
 * sets up the rocket and children, then lets the UI refresh. Children learn about step and mode
 * changes through BroadcastMessage, and rocket touches come back through RocketTouched.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpaceComparisonScene : MonoBehaviour {
	public GameObject introPartGO;
	public GameObject comparisonPartGO;
	public GameObject quizPartGO;

	public SpaceComparisonRocket rocket;
	public GameObject asteroidHolder;
	public GameObject asteroidPrefab;
	int asteroidCount;

	public enum ScenePart {Intro, Comparison, Quiz}

	public int step;

	public Animator planetAnim;
	int animStateIndex;

	string[] animStateNames = new string[]{"relative_scale", "moon_mercury_mars", "mercury_mars_venus", "mars_venus_earth", "venus_earth_neptune", "earth_neptune_uranus", "neptune_uranus_saturn", "uranus_saturn_jupiter", "solar_system"};

	public SpaceComparisonQuiz quiz;

	public ScenePart CurrentScenePart {get; private set;}

	public SpaceComparisonUI sceneUI {get; private set;}
	public void LinkUI(SpaceComparisonUI ui) {
		sceneUI = ui;
		rocket.ResetLaunch();
		GoToPart(ScenePart.Intro);
	}

	// Use this for initialization
	void Start () {	
	}

	void SetCurrentScenePart(ScenePart part) {
		CurrentScenePart = part;
		introPartGO.SetActive(CurrentScenePart == ScenePart.Intro);
		comparisonPartGO.SetActive(CurrentScenePart == ScenePart.Comparison);
		quizPartGO.SetActive(CurrentScenePart == ScenePart.Quiz);
	}

	public void GoToPart(ScenePart part) {
		switch (part) {
			case ScenePart.Intro:
			IntroSequence();
			break;
			case ScenePart.Comparison:
			ComparisonSequence();
			break;
			case ScenePart.Quiz:
			QuizSequence();
			break;
		}

		// The UI is refreshed after the part is set up, so it sees the new CurrentScenePart.
		if (sceneUI != null) {
			sceneUI.RefreshForCurrentPart();
		}
	}
	
	void SpawnAsteroid() {
		GameObject a = Instantiate(asteroidPrefab);
		a.transform.parent = asteroidHolder.transform;
		a.name = "Asteroid " + asteroidCount;
		asteroidCount++;

		float yOffset = Random.Range(0.25f, 0.75f);
		if (Random.value < 0.5f) {
			yOffset = -yOffset;
		}
		// Spawned at x = -1.5 with a random height and a z offset of 0.25 to 0.75 on either side.
		a.transform.localPosition = new Vector3(-1.5f, Random.Range(0.25f,0.75f), yOffset);
		a.transform.localRotation = Quaternion.identity;
		// Starts almost invisible and is given a targetScale between 0.6 and 1.2 on its asteroid
		// component.
		a.transform.localScale = Vector3.one * 0.001f;
		a.GetComponent<SpaceComparisonAsteroid>().targetScale = Vector3.one * Random.Range(0.6f, 1.2f);
	}

	void IntroSequence() {
		SetCurrentScenePart(ScenePart.Intro);

		// Returning to the intro after a launch puts the rocket back into flight rather than
		// relaunching it.
		if (rocket.Launched && !rocket.IsFlyingInSpace()) {
			rocket.EnterSpaceFlightMode();
		}

		// Stopping the previous spawner keeps just one running at a time.
		if (asteroidSpawnerCoroutine != null) {
			StopCoroutine(asteroidSpawnerCoroutine);
		}
		asteroidSpawnerCoroutine = StartCoroutine(AsteroidSpawner());

	}

	IEnumerator AsteroidSpawner() {
		// Asteroids start only once the rocket is flying. The loop ends after the part leaves
		// Intro, within one spawn wait.
		yield return StartCoroutine(rocket.WaitForFlying());
		asteroidHolder.SetActive(true);

		while (CurrentScenePart == ScenePart.Intro) {
			SpawnAsteroid();
			yield return new WaitForSeconds(Random.Range(1f, 3f));
		}

		asteroidHolder.SetActive(false);
	}

	void ComparisonSequence() {
		SetCurrentScenePart(ScenePart.Comparison);
		// Each visit to the comparison restarts at step 1 with space objects shown.
		SetStep(1);
		SetComparisonMode(true);

		rocket.EnterComparisonMode();
	}

	void QuizSequence() {
		SetCurrentScenePart(ScenePart.Quiz);
		SetComparisonMode(true);

		rocket.EnterComparisonMode();
		quiz.StartQuiz(true);
	}

	Coroutine asteroidSpawnerCoroutine;

	public void RocketTouched() {
		if (CurrentScenePart == ScenePart.Intro && !rocket.Launched) {
			rocket.Launch();
		}
		if (CurrentScenePart == ScenePart.Quiz || CurrentScenePart == ScenePart.Comparison) {
			SwitchComparisonModes();
			// The reaction sound matches the mode that was just switched to.
			rocket.DoTouchReaction(showSpaceObjects);
		}
	}

	bool showSpaceObjects = true;
	void SwitchComparisonModes() {
		SetComparisonMode(!showSpaceObjects);
	}

	void SetComparisonMode(bool space) {
		showSpaceObjects = space;
		Debug.Log("Show space objects: " + showSpaceObjects);

		if (showSpaceObjects) {
			// Reaches this object and its children, such as each item's ShowSpaceObject.
			this.BroadcastMessage("ShowSpaceObject", SendMessageOptions.DontRequireReceiver);
		} else {
			this.BroadcastMessage("ShowFamiliarObject", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	// Update is called once per frame
	void Update () {	
	}

	bool moving;
	public void Move(int dir) {
		// The moving flag keeps steps at least half a second apart.
		if (moving) {return;}

		StartCoroutine(DoMove(dir));
	}

	public IEnumerator DoMove(int dir) {
		if (moving) {yield break;}
		moving = true;

		SetStep(step + dir);

		yield return new WaitForSeconds(0.5f);
		moving = false;
	}

	void SetStep(int s) {
		// Clamped to the range 1 to 8, so step 8 plus one stays 8; entry 0 of the name list is
		// never selected here.
		step = Mathf.Clamp(s, 1, animStateNames.Length-1);

		Debug.Log("Moving to step: " + step);
		planetAnim.SetInteger("Step", step);
		this.BroadcastMessage("StepChanged", step);
	}

	public float CurrentOrientationAngle {get; private set;}

	/// <summary>
	/// Stored for the labels, which roll their up vector by this angle.
	/// </summary>
	public void OnDeviceOrientationChange(float angle) {
		this.CurrentOrientationAngle = angle;
	}
}
