using UnityEngine;
using System.Collections;

/* 
 * 
 * In this mission, the vehicle power runs down continually.
 * The player collects lanterns and avoids other floats and gates, which
 * increase or decrease the power of the vehicle.
 * 
*/
public class CarnevaleMission : OGMission
{
	// This is the game object that carries the game and the current mission.
	private CarnevaleGame c_game;

	// If set to true, a script to spawn lanterns will get added to the entity holder at the beginning of gameplay.
	public bool includeLanterns;

	// If set to true, a script to spawn other floats will get added to the entity holder at the beginning of gameplay.
	public bool includeOtherFloats;

	// If set to true, a script to spawn flag gates will get added to the entity holder at the beginning of gameplay.
	public bool includeFlagGates;

	public float vehicleTutorialPosition;

	/// <summary>
	/// Distance ahead at which entities spawn. ResetGamePlay puts it back to 20, so change both
	/// values together.
	/// </summary>
	private float distanceToSpawnAt = 20f;
	private float finishLineAppearsDistance = 100f;

	protected override void MissionSetup ()
	{
		c_game = FindObjectOfType<CarnevaleGame>();
		game = c_game;

	}

	public override void ResetGamePlay ()
	{
		// Clears leftover entities and restores power, speed and distance, so a retried mission
		// starts from the same state as a fresh one.
		ClearEntities();
		game.vehicle.PowerRemaining = game.vehicle.MissionStartPowerLevel;
		game.vehicle.Stopped = false;
		game.vehicle.Speed = game.vehicle.DefaultSpeed;
		game.vehicle.TargetSpeed = game.vehicle.DefaultSpeed;
		DistanceTravelled = 0f;
		SetMissionCompleteActive(false);

		distanceToSpawnAt = 20f;
	}

	protected override void PreGameplay ()
	{
		// The three different types of Carnevale things.

		if(this.includeLanterns)
			StartCoroutine(LanternSpawner(0.4f, 1.5f));

		if(this.includeOtherFloats)
			StartCoroutine(OtherFloatSpawner(0.5f, 1.5f));
		
		if(this.includeFlagGates)
			StartCoroutine(FlagGateSpawner(3f, 4f));
	}

	void Update()
	{
		if(stage == MissionStage.Playing)
		{
			// Grows by 3 units per second of play until it reaches 100, so from 20 it takes about
			// 27 seconds. Entities appear farther ahead as the mission goes on.
			if(distanceToSpawnAt < 100f)
				distanceToSpawnAt += Time.deltaTime * 3f;

			if(!c_game.finishLineActive && DistanceLeft < finishLineAppearsDistance)
				c_game.ShowFinishLine(DistanceLeft);

		}
	}

	IEnumerator PlayTwoSounds(string sndA, string sndB, float gap)
	{
		game.PlaySound(sndA);
		yield return new WaitForSeconds(gap);
		game.PlaySound(sndB);
	}

	public override void HitEntity (Entity ent)
	{
		// We hit something!  We'll find out what and reward or punish accordingly.

		if(ent is Lantern)
		{
			Logger.Log(this, "Hit a lantern");
			game.PlaySound("CollectedLantern");
			// Lanterns give +10 and a gate passed through gives +5, but a missed gate costs 10. No
			// limit is applied here.
			game.vehicle.PowerRemaining += 10;
			ent.Die();
			(game.gameUI as CarnevaleGameUI).lantern.Burst(1f);
		}

		if(ent is OtherFloat)
		{
			Logger.Log(this, "Hit another float");
			// The second sound depends on the float's type and plays half a second after HitFloat.
			StartCoroutine(PlayTwoSounds("HitFloat", (ent as OtherFloat).HitSound, 0.5f));
			ent.Die();
			game.vehicle.StartDelay();
		}

		if(ent is FlagGate)
		{
			Logger.Log (this, "Hit a flag gate");
			FlagGate flag = (ent as FlagGate);

			// If we hit through the middle of the gate, we get a power bonus.  Otherwise, we get demerits.
			if(flag.PassedThrough())
			{
				game.PlaySound("BetweenFlags");
				(game.gameUI as CarnevaleGameUI).lantern.Burst(1f);
				game.vehicle.PowerRemaining += 5;
			}
			else
			{
				game.PlaySound("MissedFlags");
				game.vehicle.PowerRemaining -= 10;
			}
		}
	}

	public override IEnumerator EndOfMissionAnimationSequence ()
	{
		// At the end of this mission, the vehicle moves to the middle and we introduce the vehicle
		// control tutorial, with arrows over the STOP, SLOW and GO buttons.

		// Move the vehicle position over to the middle.
		game.vehicle.targetPos = 0f;

		// Turn on the puppeteer and growing GO arrow in the vehicle.
		game.vehicle.EnterTutorialMode();
		
		yield return new WaitForSeconds(0.25f);
	}

	protected IEnumerator LanternSpawner(float minDelay, float maxDelay)
	{
		// The loop ends on its own once the stage leaves Playing, checked after each wait.
		while(stage == MissionStage.Playing)
		{
			// If the vehicle is stopped, we don't need to spawn anything.
			if(game.vehicle.Stopped)
			{
				// While stopped, it checks again every frame, so spawning resumes as soon as the
				// vehicle moves.
				yield return new WaitForEndOfFrame();
			}
			else
			{
				// Nothing spawns at or beyond the remaining distance, so near the finish the loop
				// keeps waiting without spawning.
				if(distanceToSpawnAt < DistanceLeft)
					c_game.SpawnLantern(entityHolder, distanceToSpawnAt);

				yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
			}
		}
	}

	protected IEnumerator OtherFloatSpawner(float minDelay, float maxDelay)
	{
		while(stage == MissionStage.Playing)
		{
			// If the vehicle is stopped, we don't need to spawn anything.
			if(game.vehicle.Stopped)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				if(distanceToSpawnAt < DistanceLeft)
					c_game.SpawnOtherFloat(entityHolder, distanceToSpawnAt);

				yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
			}
		}

	}

	protected IEnumerator FlagGateSpawner(float minDelay, float maxDelay)
	{
		while(stage == MissionStage.Playing)
		{
			// If the vehicle is stopped, we don't need to spawn anything.
			if(game.vehicle.Stopped)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				if(distanceToSpawnAt < DistanceLeft)
					c_game.SpawnFlagGate(entityHolder, distanceToSpawnAt);
				
				yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
			}
		}
	}
}
