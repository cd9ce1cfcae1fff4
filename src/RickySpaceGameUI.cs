/*
 * Adds this game's parts to the shared game UI: it hooks every assigned skip button to one
 * handler, eases the power slider toward the rocket's power, and holds one tutorial coroutine per
 * mission. Each tutorial sweeps the rocket from side to side under a finger arrow, parks it at one
 * side, spawns that mission's entities and waits. It then calls TutorialOver, which a skip press
 * also calls after stopping the running tutorial.
 */
using UnityEngine;
using System.Collections;

public class RickySpaceGameUI : OGGameUI
{
	public GameObject m1TutStep1, m1TutStep2, m2TutStep1, m3TutStep1, m4TutStep1;
	public UISlider powerLevelSlider;

	public GameObject m1SkipTutButton, m2SkipTutButton, m3SkipTutButton, m4SkipTutButton;

	/// <summary>
	/// Unassigned buttons are passed over, so a mission without a skip button needs no wiring.
	/// </summary>
	protected override void SetupUI()
	{
		if (m1SkipTutButton != null)
		{
			UIEventListener.Get(m1SkipTutButton).onClick += SkipTutorialButtonPressed;
		}
		if (m2SkipTutButton != null)
		{
			UIEventListener.Get(m2SkipTutButton).onClick += SkipTutorialButtonPressed;
		}
		if (m3SkipTutButton != null)
		{
			UIEventListener.Get(m3SkipTutButton).onClick += SkipTutorialButtonPressed;
		}
		if (m4SkipTutButton != null)
		{
			UIEventListener.Get(m4SkipTutButton).onClick += SkipTutorialButtonPressed;
		}
	}

	private void SkipTutorialButtonPressed(GameObject sender)
	{
		Logger.Log(this, "Skip tutorial");
		// StopCoroutine with a string stops only coroutines started under that name; with an empty
		// name nothing is stopped and only TutorialOver runs.
		if (currentTutorialCoroutineName != string.Empty)
		{
			StopCoroutine(currentTutorialCoroutineName);
		}
		TutorialOver();
	}

	protected override void UpdatePowerIndicator()
	{
		// Power is read on a 0 to 100 scale and mapped to 0 to 1. The slider moves at most 0.25
		// per second, so a drop from 100 to 90 takes 0.4 seconds to show, while the label updates
		// at once.
		float targetSliderValue = (float)game.GetPowerRemaining() / 100f;
		powerLevelSlider.value = Mathf.MoveTowards(powerLevelSlider.value, targetSliderValue, Time.deltaTime * 0.25f);
		powerLabel.text = game.GetPowerRemaining().ToString();
	}


	#region mission-specific tutorials

	IEnumerator MissionTutorial_1()
	{
		NGUITools.SetActive(m1TutStep1, true);
		NGUITools.SetActive(m1TutStep2, false);

		// Starts this tutorial at 50 power, below the 100 that ResetGamePlay set before the
		// tutorial ran.
		game.vehicle.PowerRemaining = 50;

		ActivateFinger();
		game.vehicle.EnterTutorialMode();
		NGUITools.SetActive(fingerArrow, true);

		float elapsed = 0f;
		while (elapsed < 5f)
		{
			// The sine of twice the level time swings the target between plus and minus
			// vehicleTutorialPosition with a period of about 3.14 seconds, so the 5-second loop
			// shows about one and a half sweeps.
			game.vehicle.targetPos = Mathf.Sin(Time.timeSinceLevelLoad * 2f) * game.vehicle.vehicleTutorialPosition;
			elapsed += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		NGUITools.SetActive(fingerArrow.gameObject, false);

		// Parks the rocket at -vehicleTutorialPosition and spawns a pink star in line with it, 7
		// units up.
		game.vehicle.targetPos = -game.vehicle.vehicleTutorialPosition;
		((RickySpaceGame)game).SpawnPinkStar(game.tempEntitiesHolder, new Vector3(-game.vehicle.vehicleTutorialPosition, 7f, 0f));
		yield return new WaitForSeconds(1f);

		NGUITools.SetActive(m1TutStep1, false);
		NGUITools.SetActive(m1TutStep2, true);
		NGUITools.SetActive(powerArrow, true);

		// Step two, with the power arrow, stays up for 5 seconds; the whole tutorial takes about
		// 11 seconds before gameplay.
		yield return new WaitForSeconds(5f);

		// tutorial over, start the game
		TutorialOver();
	}

	IEnumerator MissionTutorial_2()
	{
		NGUITools.SetActive(m2TutStep1, true);

		ActivateFinger();
		game.vehicle.EnterTutorialMode();
		NGUITools.SetActive(fingerArrow, true);

		float elapsed = 0f;
		while (elapsed < 3f)
		{
			game.vehicle.targetPos = Mathf.Sin(Time.timeSinceLevelLoad * 2f) * game.vehicle.vehicleTutorialPosition;
			elapsed += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		NGUITools.SetActive(fingerArrow.gameObject, false);

		game.vehicle.targetPos = -game.vehicle.vehicleTutorialPosition;
		RickySpaceGame r_game = (RickySpaceGame)game;

		// Three aliens with chasesRicky turned off come in at x -1, 2 and 0, spaced 0.25 and 0.4
		// seconds apart; 7 seconds follow the last one before TutorialOver.
		GameObject alienGO = r_game.SpawnAlien(r_game.tempEntitiesHolder, new Vector3(-1f, 7f, 0f));
		alienGO.GetComponent<Alien>().chasesRicky = false;
		yield return new WaitForSeconds(0.25f);

		alienGO = r_game.SpawnAlien(r_game.tempEntitiesHolder, new Vector3(2f, 7f, 0f));
		alienGO.GetComponent<Alien>().chasesRicky = false;
		yield return new WaitForSeconds(0.4f);

		alienGO = r_game.SpawnAlien(r_game.tempEntitiesHolder, new Vector3(0f, 7f, 0f));
		alienGO.GetComponent<Alien>().chasesRicky = false;
		yield return new WaitForSeconds(7f);

		// tutorial over, start the game
		TutorialOver();
	}

	IEnumerator MissionTutorial_3()
	{
		NGUITools.SetActive(m3TutStep1, true);

		ActivateFinger();
		game.vehicle.EnterTutorialMode();
		NGUITools.SetActive(fingerArrow, true);

		float elapsed = 0f;
		while (elapsed < 3f)
		{
			game.vehicle.targetPos = Mathf.Sin(Time.timeSinceLevelLoad * 2f) * game.vehicle.vehicleTutorialPosition;
			elapsed += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		NGUITools.SetActive(fingerArrow.gameObject, false);

		game.vehicle.targetPos = -game.vehicle.vehicleTutorialPosition;
		// One blue star in line with the parked rocket, then 5 seconds before gameplay.
		GameObject starGO = ((RickySpaceGame)game).SpawnBlueStar(game.tempEntitiesHolder, new Vector3(-game.vehicle.vehicleTutorialPosition, 7f, 0f));
		yield return new WaitForSeconds(5f);

		// tutorial over, start the game
		TutorialOver();
	}

	IEnumerator MissionTutorial_4()
	{
		NGUITools.SetActive(m4TutStep1, true);

		ActivateFinger();
		game.vehicle.EnterTutorialMode();
		NGUITools.SetActive(fingerArrow.gameObject, true);

		float elapsed = 0f;
		while (elapsed < 3f)
		{
			game.vehicle.targetPos = Mathf.Sin(Time.timeSinceLevelLoad * 2f) * game.vehicle.vehicleTutorialPosition;
			elapsed += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		NGUITools.SetActive(fingerArrow, false);

		game.vehicle.targetPos = -game.vehicle.vehicleTutorialPosition;
		RickySpaceGame r_game = (RickySpaceGame)game;
		// Three comets at x -0.5, 2 and 0, spaced 0.25 and 0.4 seconds apart, with 2 seconds after
		// the last; the whole tutorial takes about 5.65 seconds.
		GameObject cometGO = r_game.SpawnComet(game.tempEntitiesHolder, new Vector3(-0.5f, 7f, 0f));
		yield return new WaitForSeconds(0.25f);

		cometGO = r_game.SpawnComet(game.tempEntitiesHolder, new Vector3(2f, 7f, 0f));
		yield return new WaitForSeconds(0.4f);

		cometGO = r_game.SpawnComet(game.tempEntitiesHolder, new Vector3(0f, 7f, 0f));
		yield return new WaitForSeconds(2f);

		// tutorial over, start the game
		TutorialOver();
	}

	#endregion
}
