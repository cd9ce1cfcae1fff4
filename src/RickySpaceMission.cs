using UnityEngine;
using System.Collections;

/// <summary>
/// Runs one mission of the space game. Inspector flags choose which entity kinds spawn, each
/// through its own coroutine that runs while the stage is Playing and pauses while the rocket is
/// stopped or delayed. Caught and hit entities change score, power, warp time and delay. The
/// destination grows and rises as distance is covered, then scales up further in a landing
/// animation when the mission completes. ResetGamePlay restores power, speed, distance, score and
/// the destination before each run.
/// </summary>
public class RickySpaceMission : OGMission
{
	private RickySpaceGame r_game;

	public bool includeAsteroids;

	public bool includeAliens;

	public bool includePinkStars;

	public bool includeBlueStars;

	public bool includeComets;

	public GameObject destination;

	private float targetDestinationScale;
	private float currentDestinationScale;
	private float minDestinationScale = 1f;
	private float maxDestinationScale = 6f;
	private float destinationLandingStartScale = 10f;
	private float destinationLandingEndScale = 12f;

	private Vector3 destinationStartPosition = new Vector3(0, 3.5f, 10);
	private Vector3 destinationEndPosition = new Vector3(0, 6, 10);
	private Vector3 destinationEndOfMissionPosition = new Vector3(0, 0, 10);

	protected override void MissionSetup()
	{
		// Caches the concrete game so rocket, score and spawn calls need no cast; game is set to
		// the same object.
		r_game = FindObjectOfType<RickySpaceGame>();
		game = r_game;
	}

	public override void ResetGamePlay()
	{
		ClearEntities();
		game.vehicle.PowerRemaining = 100;
		game.vehicle.Stopped = false;
		game.vehicle.Speed = 1;
		game.vehicle.TargetSpeed = 1;
		DistanceTravelled = 0f;
		ResetDestination();
		SetMissionCompleteActive(false);
		r_game.StarsCollected = 0;
		r_game.rocket.WarpTimeRemaining = 0;
		r_game.rocket.tiltDelta = 0;
	}

	public override void SetDestinationActive(bool a)
	{
		if (destination != null)
		{
			destination.SetActive(a);
		}
	}

	public override void HitEntity(Entity ent)
	{
		// Only comets react to a hit: the rocket is delayed, which also pauses every spawner, and
		// the comet dies; a hit on any other entity changes nothing here.
		if (ent is Comet)
		{
			r_game.rocket.StartDelay();
			game.PlaySound("CometHit");
			ent.Die();
		}
	}

	public override void CaughtEntity(Entity ent)
	{
		// Pink star gives score +1 and power +5, alien takes 10 power, blue star adds 8 warp time;
		// an entity of none of these kinds changes nothing.
		if (ent is PinkStar)
		{
			r_game.StarsCollected++;
			game.vehicle.PowerRemaining += 5;
			r_game.rocket.CollectEntity(ent);
			game.PlaySound("PinkStarCaught");
		}
		if (ent is Alien)
		{
			game.vehicle.PowerRemaining -= 10;
			r_game.rocket.CollectEntity(ent);
			game.PlaySound("AlienCaught");
		}
		if (ent is BlueStar)
		{
			r_game.rocket.WarpTimeRemaining += 8;
			r_game.rocket.CollectEntity(ent);
			game.PlaySound("BlueStarCaught");
		}
	}

	void Update()
	{
		if (stage == OGMission.MissionStage.Playing)
		{
			// t is the share of the trip covered, and Lerp clamps it to 0..1; halfway, t = 0.5
			// gives a target scale of 3.5 and y 4.75.
			float t = DistanceTravelled / DistanceToDestination;
			targetDestinationScale = Mathf.Lerp(minDestinationScale, maxDestinationScale, t);
			destination.transform.localPosition = Vector3.Lerp(destinationStartPosition, destinationEndPosition, t);
		}

		// Runs in every stage, so the scale keeps easing at 2 units per second during the landing
		// animation, which only moves the target; position is set directly.
		currentDestinationScale = Mathf.MoveTowards(currentDestinationScale, targetDestinationScale, 2f * Time.deltaTime);
		destination.transform.localScale = Vector3.one * currentDestinationScale;
	}

	protected void ResetDestination()
	{
		// Setting both values stops the destination from easing down from the previous mission's
		// size.
		targetDestinationScale = currentDestinationScale = 1;
		destination.transform.localPosition = destinationStartPosition;
	}

	protected override void PreGameplay()
	{
		// Delay ranges in seconds: asteroids 2 to 4, aliens 1.5 to 4, pink stars 0.25 to 1, blue
		// stars and comets 3 to 6; each enabled kind spawns on its own coroutine, independent of
		// the others.
		if (includeAsteroids)
		{
			StartCoroutine(AsteroidSpawner(2, 4));
		}

		if (includeAliens)
		{
			StartCoroutine(AlienSpawner(1.5f, 4f));
		}

		if (includePinkStars)
		{
			StartCoroutine(PinkStarSpawner(0.25f, 1f));
		}

		if (includeBlueStars)
		{
			StartCoroutine(BlueStarSpawner(3f, 6f));
		}

		if (includeComets)
		{
			StartCoroutine(CometSpawner(3f, 6f));
		}
	}

	protected override void PostGameplay()
	{
		r_game.rocket.CloseHatch();
	}

	public override IEnumerator EndOfMissionAnimationSequence()
	{
		// The landing plays only when the mission is Complete; otherwise the destination is just
		// hidden.
		if (stage == OGMission.MissionStage.Complete)
		{
			game.vehicle.targetPos = 0;
			game.vehicle.EnterTutorialMode();
			// some fancy stuff
			float time = 0;
			float landingPrepareTime = 6f;
			float landingCompleteTime = 4f;
			game.PlaySound("RocketLanding");
			// Over 6 seconds the rocket tilt goes from 0 to 1, the target scale from 6 to 10, and
			// the destination slides down to y 0; Update eases the actual scale behind it.
			while (time < landingPrepareTime)
			{
				time += Time.deltaTime;
				float t = time / landingPrepareTime;
				r_game.rocket.tiltDelta = t;
				targetDestinationScale = Mathf.Lerp(maxDestinationScale, destinationLandingStartScale, t);
				destination.transform.localPosition = Vector3.Lerp(destinationEndPosition, destinationEndOfMissionPosition, t);
				yield return new WaitForEndOfFrame();
			}
			// The fade is not awaited, so it runs during the 4-second final growth from scale 10
			// to 12.
			StartCoroutine(game.gameUI.FadeOut(2, 0.75f));
			time = 0;
			while (time < landingCompleteTime)
			{
				time += Time.deltaTime;
				float t = time / landingCompleteTime;
				targetDestinationScale = Mathf.Lerp(destinationLandingStartScale, destinationLandingEndScale, t);
				yield return new WaitForEndOfFrame();
			}
			// Also not awaited, so the destination is hidden as soon as the fade-in begins.
			StartCoroutine(game.gameUI.FadeIn());
		}
		SetDestinationActive(false);
	}

	protected override void PreMissionComplete()
	{
		r_game.rocket.ShowRocket(false);
	}

	protected override void PostMissionComplete()
	{
	}

	protected IEnumerator PinkStarSpawner(float minDelay, float maxDelay)
	{
		// Stage is checked once per loop, after any wait, so a spawner ends at its first check
		// after play stops; while the rocket is stopped or delayed it checks again every frame
		// without spawning.
		while (stage == OGMission.MissionStage.Playing)
		{
			if (game.vehicle.Stopped || r_game.rocket.Delayed)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				r_game.SpawnPinkStar(entityHolder);
				yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
			}

		}
	}

	/// <summary>
	/// Same loop as PinkStarSpawner, for blue stars.
	/// </summary>
	protected IEnumerator BlueStarSpawner(float minDelay, float maxDelay)
	{
		while (stage == OGMission.MissionStage.Playing)
		{
			if (game.vehicle.Stopped || r_game.rocket.Delayed)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				r_game.SpawnBlueStar(entityHolder);
				yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
			}

		}
	}

	/// <summary>
	/// Same loop as PinkStarSpawner, for asteroids.
	/// </summary>
	protected IEnumerator AsteroidSpawner(float minDelay, float maxDelay)
	{
		while (stage == OGMission.MissionStage.Playing)
		{
			if (game.vehicle.Stopped || r_game.rocket.Delayed)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				r_game.SpawnAsteroid(entityHolder);
				yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
			}

		}
	}

	/// <summary>
	/// Same loop as PinkStarSpawner, for aliens.
	/// </summary>
	protected IEnumerator AlienSpawner(float minDelay, float maxDelay)
	{
		while (stage == OGMission.MissionStage.Playing)
		{
			if (game.vehicle.Stopped || r_game.rocket.Delayed)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				r_game.SpawnAlien(entityHolder);
				yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
			}

		}
	}

	/// <summary>
	/// Same loop as PinkStarSpawner, for comets.
	/// </summary>
	protected IEnumerator CometSpawner(float minDelay, float maxDelay)
	{
		while (stage == OGMission.MissionStage.Playing)
		{
			if (game.vehicle.Stopped || r_game.rocket.Delayed)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				r_game.SpawnComet(entityHolder);
				yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
			}

		}
	}
}
