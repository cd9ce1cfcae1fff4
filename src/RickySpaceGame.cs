/*
 * Runs the space game around a single rocket. Start points the camera, binds the UI and the
 * rocket, then starts the first fade-in and the game sequence side by side. Each mission goes
 * through reset, tutorial, intro, countdown and gameplay in MissionSequence. The out-of-power and
 * end-of-game sequences play short cutscenes by fading the screen and moving separate rocket
 * objects while the playable rocket is hidden. Mission and tutorial code call the Spawn methods to
 * create entities under a holder; each kind keeps its own running count, which names the objects.
 */
using UnityEngine;
using System.Collections;

public class RickySpaceGame : OGGame
{
	public Rocket rocket;
	public GameObject pinkStarPrefab, asteroidPrefab, alienPrefab, blueStarPrefab, cometPrefab;

	public int PinkStarsSpawned { get; private set; }

	public int AsteroidsSpawned { get; private set; }

	public int AliensSpawned { get; private set; }

	public int BlueStarsSpawned { get; private set; }

	public int CometsSpawned { get; private set; }

	/// <summary>
	/// Scales given to every spawned entity of the matching kind; blue stars and comets are
	/// stretched along y, while asteroids ignore these and get a random size.
	/// </summary>
	public Vector3 pinkStarScale = new Vector3(0.5f, 0.5f, 0.5f);
	public Vector3 alienScale = new Vector3(1f, 1f, 1f);
	public Vector3 blueStarScale = new Vector3(0.5f, 1f, 0.5f);
	public Vector3 cometScale = new Vector3(1f, 2.5f, 1f);

	/// <summary>
	/// Half-width of the x range for randomly placed pink stars, blue stars, aliens and comets: x
	/// is drawn from -2.25 to 2.25, while asteroids use the wider -6 to 6.
	/// </summary>
	private float spawnRange = 2.25f;

	/// <summary>
	/// Score for the current mission: the mission's ResetGamePlay sets it to 0, each caught pink
	/// star adds one, and GetScore returns it.
	/// </summary>
	public int StarsCollected;

	/// <summary>
	/// Cutscene rockets, each shown only during its own sequence and turned off in Start so none is
	/// visible when the scene loads.
	/// </summary>
	public GameObject lostInSpaceRocket;
	public GameObject endOfGameRocket;
	public GameObject openingSceneRocket;


	void Start()
	{
		ApplyColoring();

		// OVERRIDE TO START ON A PARTICULAR MISSION
		missionToStartOn = 0;

		// set the camera's position and rotation for this game itself
		Camera.main.transform.position = new Vector3(0, 0, -12);
		Camera.main.transform.rotation = Quaternion.Euler(0, 0, 0);
		Camera.main.fieldOfView = 40f;

		// The base class drives the vehicle, so the mission's game.vehicle and this class's rocket
		// are the same object; power or Stopped set through either is seen through both.
		vehicle = rocket;

		gameUI = FindObjectOfType<RickySpaceGameUI>();
		// The UI gets its back-reference before the coroutines below start, since its power
		// display and tutorials read game.
		gameUI.game = this;
		gameUI.ResetUI();

		lostInSpaceRocket.SetActive(false);
		endOfGameRocket.SetActive(false);
		openingSceneRocket.SetActive(false);

		rocket.Speed = 1f;
		rocket.TargetSpeed = 1f;
		rocket.WarpTimeRemaining = 0;

		// Neither coroutine is awaited, so the first fade-in runs alongside the start of
		// GameSequence.
		StartCoroutine(gameUI.FadeIn());
		StartCoroutine(GameSequence());
	}

	public override int GetPowerRemaining()
	{
		return rocket.PowerRemaining;
	}

	public override bool PowerIsLow()
	{
		return rocket.HasLowPower;
	}

	public override int GetScore()
	{
		return StarsCollected;
	}

	/// <summary>
	/// Runs one mission and completes only when the mission's GamePlaySequence does.
	/// </summary>
	protected override IEnumerator MissionSequence(int m)
	{
		ActivateMission(m);
		currentMission.SetDestinationActive(false);
		currentMission.ResetGamePlay();
		gameUI.ResetUI();
		gameUI.ConfigureForGamePlay();
		lostInSpaceRocket.SetActive(false);
		endOfGameRocket.SetActive(false);
		// Forces the vehicle to position 0 and shows the playable rocket instead of the
		// uncontrollable one before the hatch opens half a second later.
		vehicle.ForceVehiclePosition(0);
		rocket.ShowRocket(true);
		rocket.ShowUncontrollableRocket(false);
		rocket.GetComponent<AudioSource>().volume = 0.5f;

		yield return new WaitForSeconds(0.5f);
		rocket.OpenHatch();

		// launch sequence and tutorial
		// nothing will spawn until the tutorial is over and it's set to "Intro"
		currentMission.stage = OGMission.MissionStage.Tutorial;
		yield return StartCoroutine(gameUI.ShowTutorialForMission(currentMissionIndex));

		// The destination stays hidden through the tutorial and appears only once the stage moves
		// to Intro.
		currentMission.SetDestinationActive(true);
		currentMission.stage = OGMission.MissionStage.Intro;
		yield return StartCoroutine(gameUI.ShowIntroForMission(currentMissionIndex));

		yield return StartCoroutine(gameUI.ShowCountdown());

		// play!!
		yield return StartCoroutine(currentMission.GamePlaySequence());

		// Silences the rocket's audio source, set to 0.5 above, once gameplay returns.
		rocket.GetComponent<AudioSource>().volume = 0f;
	}

	/// <summary>
	/// After the hatch closes, three rounds of fade-in, one-second hold and fade-out show the lost
	/// rocket at z 10.5, 11.25 and 11.45, each farther from the camera at z -12. A final shot then
	/// places it at x -1.5, rotated -90 degrees, and fades in.
	/// </summary>
	protected override IEnumerator OutOfPowerSequence()
	{
		currentMission.SetDestinationActive(false);
		rocket.CloseHatch();

		yield return new WaitForSeconds(0.5f);
		yield return StartCoroutine(gameUI.FadeOut());


		rocket.ShowRocket(false);
		rocket.ShowUncontrollableRocket(false);
		lostInSpaceRocket.SetActive(true);

		lostInSpaceRocket.transform.localPosition = new Vector3(0, -1.65f, 10.5f);
		lostInSpaceRocket.transform.localRotation = Quaternion.Euler(0, 0, 0);

		PlaySound("OutOfPower");
		yield return StartCoroutine(gameUI.FadeIn());
		yield return new WaitForSeconds(1f);
		yield return StartCoroutine(gameUI.FadeOut());
		lostInSpaceRocket.transform.localPosition = new Vector3(0, -1.65f, 11.25f);
		yield return StartCoroutine(gameUI.FadeIn());
		yield return new WaitForSeconds(1f);
		yield return StartCoroutine(gameUI.FadeOut());
		lostInSpaceRocket.transform.localPosition = new Vector3(0, -1.65f, 11.45f);
		yield return StartCoroutine(gameUI.FadeIn());
		yield return new WaitForSeconds(1f);
		yield return StartCoroutine(gameUI.FadeOut());
		yield return new WaitForSeconds(1f);

		lostInSpaceRocket.transform.localPosition = new Vector3(-1.5f, -0.4f, 0);
		lostInSpaceRocket.transform.localRotation = Quaternion.Euler(0, 0, -90);
		yield return StartCoroutine(gameUI.FadeIn());
	}

	/// <summary>
	/// Hides both playable rocket models, shows the opening-scene rocket for as long as the UI's
	/// intro runs, then hides it again.
	/// </summary>
	protected override IEnumerator OpeningSequence()
	{
		gameUI.ResetUI();
		gameUI.ConfigureForOpeningSequence();
		rocket.ShowRocket(false);
		rocket.ShowUncontrollableRocket(false);
		openingSceneRocket.SetActive(true);

		yield return StartCoroutine(gameUI.ShowIntro());

		openingSceneRocket.SetActive(false);

	}

	/// <summary>
	/// Closing cutscene before the end UI: after the hatch closes and the screen fades out, the
	/// playable rocket is hidden and stopped, and the end rocket is moved in two timed steps.
	/// </summary>
	protected override IEnumerator EndOfGameSequenceBeforeUI()
	{
		Vector3 startPos = new Vector3(0, 0, 0);
		Vector3 endPos = new Vector3(0, -2f, 0);
		rocket.GetComponent<AudioSource>().volume = 0.8f;

		rocket.CloseHatch();
		yield return new WaitForSeconds(0.5f);
		yield return StartCoroutine(gameUI.FadeOut());

		rocket.StopDelay();
		rocket.ShowRocket(false);
		rocket.ShowUncontrollableRocket(false);
		currentMission.SetDestinationActive(false);
		// Stopped also pauses the mission's spawners, which poll vehicle.Stopped every frame.
		rocket.Stopped = true;
		yield return new WaitForSeconds(0.25f);

		endOfGameRocket.SetActive(true);
		endOfGameRocket.GetComponent<Animator>().Play("start");
		endOfGameRocket.transform.localPosition = startPos;
		yield return new WaitForSeconds(0.25f);
		yield return StartCoroutine(gameUI.FadeIn());

		// Each loop lerps by time / maxTime and exits once time reaches maxTime, so the last frame
		// falls just short of endPos; at 60 frames per second the last t is about 0.998.
		float time = 0;
		float maxTime = 7f;
		while (time < maxTime)
		{
			endOfGameRocket.transform.localPosition = Vector3.Lerp(startPos, endPos, time / maxTime);
			time += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		// The second move starts where the first one aimed and travels 10 units away from the
		// camera in 6 seconds, while the landing sound replaces the rocket audio.
		startPos = endPos;
		endPos = new Vector3(0, -0.75f, 10);
		rocket.GetComponent<AudioSource>().volume = 0f;
		PlaySound("RocketLanding");
		time = 0;
		maxTime = 6;
		while (time < maxTime)
		{
			endOfGameRocket.transform.localPosition = Vector3.Lerp(startPos, endPos, time / maxTime);
			time += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		yield return StartCoroutine(gameUI.FadeOut());
		endOfGameRocket.SetActive(false);
	}

	/// <summary>
	/// Random-x overload: places the star at y 7 and z 0 in the holder's space, with x within plus
	/// or minus spawnRange.
	/// </summary>
	public GameObject SpawnPinkStar(GameObject holder)
	{
		return SpawnPinkStar(holder, new Vector3(Random.Range(-spawnRange, spawnRange), 7f, 0f));
	}

	public GameObject SpawnPinkStar(GameObject holder, Vector3 position)
	{
		// The counter rises before naming, so the first star is "Pink Star 1"; nothing here resets
		// the counts, so they keep rising across missions.
		PinkStarsSpawned++;
		GameObject go = Instantiate(pinkStarPrefab);
		go.name = "Pink Star " + PinkStarsSpawned;
		// Parenting before setting localPosition makes the position relative to the holder.
		go.transform.parent = holder.transform;
		go.transform.localPosition = position;
		go.transform.localScale = pinkStarScale;
		LinkEntities(go);

		return go;
	}

	public GameObject SpawnBlueStar(GameObject holder)
	{
		return SpawnBlueStar(holder, new Vector3(Random.Range(-spawnRange, spawnRange), 7f, 0f));
	}

	public GameObject SpawnBlueStar(GameObject holder, Vector3 position)
	{
		BlueStarsSpawned++;
		GameObject go = Instantiate(blueStarPrefab);
		go.name = "Blue Star " + BlueStarsSpawned;
		go.transform.parent = holder.transform;
		go.transform.localPosition = position;
		go.transform.localScale = blueStarScale;
		LinkEntities(go);

		return go;
	}

	/// <summary>
	/// Asteroids have no position overload: x is drawn from -6 to 6 and z is 1, and one random
	/// factor from 0.5 to 2 scales x and y equally while z stays 1.
	/// </summary>
	public GameObject SpawnAsteroid(GameObject holder)
	{
		AsteroidsSpawned++;
		GameObject go = Instantiate(asteroidPrefab);
		go.name = "Asteroid " + AsteroidsSpawned;
		go.transform.parent = holder.transform;
		go.transform.localPosition = new Vector3(Random.Range(-6, 6f), 7f, 1);
		float scale = Random.Range(0.5f, 2f);
		go.transform.localScale = new Vector3(scale, scale, 1);
		LinkEntities(go);

		return go;
	}

	public GameObject SpawnAlien(GameObject holder)
	{
		return SpawnAlien(holder, new Vector3(Random.Range(-spawnRange, spawnRange), 7f, 0.1f));
	}

	public GameObject SpawnAlien(GameObject holder, Vector3 position)
	{
		AliensSpawned++;
		GameObject go = Instantiate(alienPrefab);
		go.name = "Alien " + AliensSpawned;
		go.transform.parent = holder.transform;
		go.transform.localPosition = position;
		go.transform.localScale = alienScale;
		LinkEntities(go);

		// Set after LinkEntities, so it overrides the prefab's deathTime; only aliens get this
		// here.
		go.GetComponent<Entity>().deathTime = 1f;

		return go;
	}

	public GameObject SpawnComet(GameObject holder)
	{
		// Same x range and height as the alien overload, including z 0.1.
		return SpawnComet(holder, new Vector3(Random.Range(-spawnRange, spawnRange), 7f, 0.1f));
	}

	public GameObject SpawnComet(GameObject holder, Vector3 position)
	{
		CometsSpawned++;
		GameObject go = Instantiate(cometPrefab);
		go.name = "Comet " + CometsSpawned;
		go.transform.parent = holder.transform;
		go.transform.localPosition = position;
		go.transform.localScale = cometScale;
		LinkEntities(go);

		return go;
	}
}
