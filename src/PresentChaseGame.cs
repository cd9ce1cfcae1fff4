/*
 * Runs a timed game in which a character collects presents that spawn near it. Update finds the UI
 * lazily, subscribes its buttons and starts a reset: presents are cleared, one present is placed
 * ahead of the origin, and the character is unlocked. Collecting that first present switches the
 * state from Pending to Running and starts a countdown that ticks once per second. While the game
 * is running, every frame queues a delayed spawn as long as the present count is under its cap.
 * When time runs out the state becomes Over, the character is locked, presents are cleared and the
 * score is shown.
 */
using System.Collections;
using UnityEngine;

public class PresentChaseGame : MonoBehaviour
{
	public enum GameState
	{
		Pending = 0,
		Running = 1,
		Over = 2
	}

	/// <summary>
	/// Round length in seconds; Countdown subtracts one per second, so a round plays 20 ticks
	/// before the time-up clip.
	/// </summary>
	public static readonly int GameLength = 20;

	public GeoffreyPresentChaser geoffrey;

	private PresentChaseUI ui;

	public GameObject[] presentPrefabs;

	public GameObject presentHolder;

	public AudioClip[] successClips;

	public AudioClip tickNormalClip;

	public AudioClip tickQuickClip;

	public AudioClip timeUpClip;

	/// <summary>
	/// Number of live presents: SpawnPresent raises it, collection lowers it and ClearPresents
	/// zeroes it; spawning is allowed only while it is below maxPresentCount.
	/// </summary>
	private int currentPresentCount;

	public Material geoffreyMaterial;

	public int maxPresentCount = 1;

	/// <summary>
	/// Range in seconds (x = min, y = max) for the random delay before each spawn.
	/// </summary>
	public Vector2 presentSpawnDelay = Vector2.zero;

	public bool ResetOnDisable = true;

	/// <summary>
	/// Blend value written to the material each frame; it eases toward targetOfficialTextureWeight.
	/// </summary>
	private float officialTextureWeight;

	private float targetOfficialTextureWeight;

	private bool useOfficialTexture;

	public Collider spawnBoundsCollider;

	public float spawnMinDistanceFromGeoffrey = 0.5f;

	public float spawnMaxDistanceFromGeoffrey = 1f;

	public int timeRemaining { get; private set; }

	public GameState CurrentState { get; private set; }

	public int presentsSpawned { get; private set; }

	public int presentsCollected { get; private set; }

	private Present activePresent;

	private void ClearPresents()
	{
		// Destroy is deferred to the end of the frame, so the children stay in place while the
		// loop walks them.
		foreach (Transform item in presentHolder.transform)
		{
			Object.Destroy(item.gameObject);
		}
		activePresent = null;
		currentPresentCount = 0;
	}

	private void Awake()
	{
		ClearPresents();
	}

	private void OnDisable()
	{
		// With reset turned off, disabling keeps the state and the button subscriptions.
		if (!ResetOnDisable)
		{
			return;
		}
		if (ui != null)
		{
			ui.HideScore();
			ui.ShowTimer(false);
			if (ui.ToggleTextureButtonGO != null)
			{
				// Removes the handlers that Update added, so a later UI lookup does not stack a
				// second set.
				UIEventListener.Get(ui.ToggleTextureButtonGO).onClick -= ToggleOfficialTexture;
				UIEventListener.Get(ui.replayButtonGO).onClick -= ReplayGame;
			}
		}
		CurrentState = GameState.Pending;
		ClearPresents();
		if (geoffrey != null)
		{
			geoffrey.ResetGeoffrey();
		}
		presentsCollected = 0;
		// A null ui makes the next Update look up the UI again, resubscribe the buttons and
		// replay.
		ui = null;
	}

	private void Start()
	{
	}

	public void UseOfficialTexture(bool s)
	{
		useOfficialTexture = s;
		// Only the target changes here; Update moves the actual weight toward it.
		targetOfficialTextureWeight = (useOfficialTexture ? 1 : 0);
	}

	public void ToggleOfficialTexture(GameObject sender)
	{
		UseOfficialTexture(!useOfficialTexture);
	}

	private void Update()
	{
		// At 5 units per second, a full change from 0 to 1 takes 0.2 seconds.
		officialTextureWeight = Mathf.MoveTowards(officialTextureWeight, targetOfficialTextureWeight, 5f * Time.deltaTime);
		if (geoffreyMaterial != null)
		{
			geoffreyMaterial.SetFloat("_OfficialWeight", officialTextureWeight);
		}
		if (ui == null)
		{
			ui = Object.FindObjectOfType<PresentChaseUI>();
			if (ui != null && ui.ToggleTextureButtonGO != null)
			{
				UIEventListener.Get(ui.ToggleTextureButtonGO).onClick += ToggleOfficialTexture;
				UIEventListener.Get(ui.replayButtonGO).onClick += ReplayGame;
			}
			if (ui != null)
			{
				ReplayGame(null);
			}
		}
		// This runs every frame while under the cap, so several spawn coroutines can be waiting at
		// once; the recheck after the delay stops the extra ones.
		if (CurrentState == GameState.Running && currentPresentCount < maxPresentCount)
		{
			StartCoroutine(SpawnPresentAfterDelay(Random.Range(presentSpawnDelay.x, presentSpawnDelay.y)));
		}
	}

	private IEnumerator SpawnPresentAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		// The state and count are rechecked because the round may have ended, or another waiting
		// spawn may have filled the cap, during the delay.
		if (CurrentState == GameState.Running && currentPresentCount < maxPresentCount)
		{
			SpawnPresent(ChooseSpawnLocation());
		}
	}

	public void ReplayGame(GameObject sender)
	{
		StartCoroutine(ResetGame());
	}

	/// <summary>
	/// Leaves the game in Pending; the timer starts only when the present spawned here is
	/// collected.
	/// </summary>
	private IEnumerator ResetGame()
	{
		ui.HideScore();
		ui.ShowTimer(false);
		CurrentState = GameState.Pending;
		ClearPresents();
		geoffrey.ResetGeoffrey();
		presentsCollected = 0;
		yield return new WaitForSeconds(1f);
		SpawnPresent(new Vector3(0f, 0f, 0.5f));
		yield return new WaitForSeconds(0.25f);
		geoffrey.Locked = false;
	}

	private void BeginGame()
	{
		timeRemaining = GameLength;
		CurrentState = GameState.Running;
		ui.ShowTimer(true);
		StartCoroutine(Countdown());
	}

	private void GameOver()
	{
		CurrentState = GameState.Over;
		geoffrey.Locked = true;
		ClearPresents();
		ui.ShowScore(presentsCollected);
		ui.ShowTimer(false);
	}

	private Vector3 ChooseSpawnLocation()
	{
		Vector3 localPosition = geoffrey.transform.localPosition;
		// If no collider is set, a 1 × 0.1 × 1 box centred on the origin is used.
		Bounds bounds = ((!(spawnBoundsCollider != null)) ? new Bounds(Vector3.zero, new Vector3(1f, 0.1f, 1f)) : spawnBoundsCollider.bounds);
		// Tries up to 50 random points on a ring between the min and max distance around the
		// character and returns the first one inside the bounds.
		for (int i = 1; i <= 50; i++)
		{
			float angle = Random.Range(0f, (float)Mathf.PI * 2f);
			float distance = Random.Range(spawnMinDistanceFromGeoffrey, spawnMaxDistanceFromGeoffrey);
			Vector3 vector = localPosition + new Vector3(Mathf.Sin(angle) * distance, 0f, Mathf.Cos(angle) * distance);
			if (bounds.Contains(vector))
			{
				return vector;
			}
		}
		// If all 50 tries fall outside the bounds, the present goes to the origin.
		return Vector3.zero;
	}

	public void HandlePresentCollected(Present p)
	{
		Object.Destroy(p.gameObject);
		AudioSource.PlayClipAtPoint(successClips[Random.Range(0, successClips.Length)], geoffrey.transform.position);
		// Collecting the present placed by ResetGame is what starts the round.
		if (CurrentState == GameState.Pending)
		{
			BeginGame();
		}
		// The count is lowered before the new spawn is queued, so that spawn's cap check can pass.
		currentPresentCount--;
		presentsCollected++;
		StartCoroutine(SpawnPresentAfterDelay(Random.Range(presentSpawnDelay.x, presentSpawnDelay.y)));
	}

	private void SpawnPresent(Vector3 pos)
	{
		// The integer Random.Range excludes its maximum, so every prefab index can be picked.
		int prefabIndex = Random.Range(0, presentPrefabs.Length);
		GameObject prefab = presentPrefabs[prefabIndex];
		GameObject present = Object.Instantiate(prefab);
		activePresent = present.GetComponent<Present>();
		activePresent.owner = this;
		present.transform.parent = presentHolder.transform;
		present.transform.localPosition = pos;
		present.transform.localScale = Vector3.one;
		presentsSpawned++;
		// For example, "Present 3 [1]" is the third present spawned, made from prefab 1.
		present.name = "Present " + presentsSpawned + " [" + prefabIndex + "]";
		currentPresentCount++;
	}

	private IEnumerator Countdown()
	{
		float delta = 0.125f;
		float volume = 1f;
		AudioSource audio = GetComponent<AudioSource>();
		if (audio == null)
		{
			audio = gameObject.AddComponent<AudioSource>();
		}
		while (timeRemaining > 0)
		{
			float fraction = (float)timeRemaining / (float)GameLength;
			// Quantises the remaining time into eighths: with 13 of 20 seconds left, 0.65 × 8 =
			// 5.2 rounds up to 6, giving progress 0.75.
			int segments = Mathf.CeilToInt(fraction * 8f);
			float progress = (float)segments * delta;
			ui.SetTimerProgress(progress);
			// The quick tick plays on the last three seconds (3, 2, 1).
			if (timeRemaining < 4)
			{
				audio.PlayOneShot(tickQuickClip, volume);
			}
			else
			{
				audio.PlayOneShot(tickNormalClip, volume);
			}
			yield return new WaitForSeconds(1f);
			timeRemaining--;
		}
		audio.PlayOneShot(timeUpClip, volume);
		GameOver();
	}
}
