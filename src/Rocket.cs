/*
 * Drives the player's rocket each frame. It sets a target speed of 3 while warp time remains and 1
 * otherwise, leaving it alone while delayed. It then lets the base vehicle update speed and power,
 * reads input only outside tutorial, delay and stop, and places the model from tiltDelta and the
 * horizontal position. Hits on the rocket's own trigger go to game.HitEntity, while the net
 * reports catches through HandleNetHit. StartDelay and StopDelay swap between the normal and
 * uncontrollable models.
 */
using UnityEngine;

public class Rocket : OGVehicle {
	public RocketNet net;
	public float WarpTimeRemaining;
	public GameObject rocketModel;
	public GameObject uncontrollableRocketModel;
	public float tiltDelta;
	public float rocketVerticalPosition = -3.0f;
	public float rocketMaxHorizontalMovement = 3.0f;

	void Start () {
		game = (RickySpaceGame)Object.FindObjectOfType(typeof(RickySpaceGame));
		TargetSpeed = 1f;
		uncontrollableRocketModel.SetActive(false);
	}

	/// <summary>
	/// Checks run in priority order, so a stopped rocket costs 0 even if delayed. Warping costs a
	/// flat 0.75 even though its target speed is 3, and normal flight costs the current Speed.
	/// </summary>
	public override float GetCurrentPowerConsumption() {
		if (Stopped) {
			return 0f;
		} else if (Delayed) {
			return 0.5f;
		} else if (WarpTimeRemaining > 0f) {
			return 0.75f;
		} else {
			return Speed;
		}
	}

	void Update() {

		if (Delayed) {
			CheckDelay();
		} else if (WarpTimeRemaining > 0f) {
			TargetSpeed = 3f;
			// Clamped at zero so the countdown ends exactly and the next frame falls back to speed
			// 1.
			WarpTimeRemaining = Mathf.Max(WarpTimeRemaining - Time.deltaTime, 0f);
		} else {
			TargetSpeed = 1f;
		}
		UpdateSpeed();
		CheckPowerLevel();

		if (!tutorialMode && !Delayed && !Stopped) {
			HandleUserInput();
		}

		// tiltDelta drives pitch, scale and height together: at 0.5 the rocket pitches 30°, scales
		// to 1.75 and sits at y -1.5 with the default vertical position.
		tiltDelta = Mathf.Clamp01(tiltDelta);
		float targetX = Mathf.Lerp(0f, 60f, tiltDelta);

		transform.localRotation = Quaternion.Euler(targetX, 180f, 0f);// for the model's pivot points. All quite hacky!
		transform.localScale = Vector3.one + Vector3.one * tiltDelta * 1.5f;
		float targetY = Mathf.Lerp (rocketVerticalPosition, 0f, tiltDelta);
		// The horizontal target is kept within ±rocketMaxHorizontalMovement, and the shown
		// position follows it at 10 units per second.
		targetPos = Mathf.Clamp (targetPos, -rocketMaxHorizontalMovement, rocketMaxHorizontalMovement);
		currentPos = Mathf.MoveTowards(currentPos, targetPos, Time.deltaTime * 10f);
		transform.localPosition = new Vector3 (currentPos, targetY, 0f);
	}

	public void OpenHatch() {
		rocketModel.GetComponent<Animator>().SetInteger("Hatch Status", 1);
		game.PlaySound("HatchOpenClose");
	}

	public void CloseHatch() {
		rocketModel.GetComponent<Animator>().SetInteger("Hatch Status", 0);
		game.PlaySound("HatchOpenClose");
	}

	void OnTriggerEnter(Collider other) {
		Entity ent = other.gameObject.GetComponent<Entity>();
		if (ent != null) {
			ent.lastHitCollider = other;
			game.HitEntity(ent);
		}
	}

	public void ShowRocket(bool s) {
		rocketModel.SetActive(s);
	}

	public void ShowUncontrollableRocket(bool s) {
		uncontrollableRocketModel.SetActive(s);
	}

	public void HandleNetHit(Collider other) {
		Entity ent = other.gameObject.GetComponent<Entity>();
		if (ent != null) {
			ent.lastHitCollider = other;
			Logger.Log(this, "Caught entity: " + ent.name);
			game.CaughtEntity(ent);
			
			if (ent is PinkStar) {
				rocketModel.GetComponent<Animator>().SetTrigger("Catch Pink Star");
			}
			if (ent is Alien) {
				rocketModel.GetComponent<Animator>().SetTrigger("Catch Alien");
			}
			if (ent is BlueStar) {
				rocketModel.GetComponent<Animator>().SetTrigger("Catch Blue Star");
			}
		}
	}
	
	/// <summary>
	/// Parenting to the net makes the entity travel with the rocket, and its colliders are turned
	/// off so it cannot trigger again.
	/// </summary>
	public void CollectEntity(Entity ent) {
		ent.transform.parent = net.transform;
		ent.DisableColliders();
		ent.Caught();
	}

	public override void StartDelay() {
		base.StartDelay();
		// Warp is cancelled so it does not resume when the delay ends.
		WarpTimeRemaining = 0f;
		ShowRocket(false);
		ShowUncontrollableRocket(true);
	}

	public override void StopDelay() {
		base.StopDelay();
		ShowUncontrollableRocket(false);
		ShowRocket(true);
		OpenHatch();
	}
}
