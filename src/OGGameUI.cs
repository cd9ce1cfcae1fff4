/*
 * Drives the game's NGUI screens: intro, mission intro, tutorial, countdown, success and failure
 * panels, plus a screen fade, a power gauge that tweens in and out, and a pointing finger that
 * tracks the vehicle. The public coroutines show a panel and then yield until a timer runs out or
 * a button handler flips a flag (waitingForUser, tutorialRunning, gameOverChoice) that the
 * coroutine polls each frame. Update refreshes the finger, the low-power warning and the debug
 * labels only while game is assigned. Subclasses fill in the empty virtual hooks for setup,
 * per-frame UI, power display and tutorials.
 */
using UnityEngine;
using System.Collections;
using AnimationOrTween;

public class OGGameUI : MonoBehaviour
{
    public enum GameOverChoice {
        Pending,
        RestartGame,
        RetryLevel,
	}
	
	public bool showDebug;
	/// <summary>
	/// Written by ShowFailure and by the restart and retry handlers.
	/// </summary>
	public GameOverChoice gameOverChoice { get; protected set; }
	
	public OGGame game;
	
	// Mission is Counting Down
	public GameObject missionCountdownUIGroup;
	public GameObject[] countdownLabel;
	public GameObject beginLabel;
	
	// Tutorial UI
	public GameObject finger;
	public GameObject fingerArrow;
	/// <summary>
	/// Name of the running tutorial coroutine, empty when none.
	/// </summary>
	protected string currentTutorialCoroutineName = string.Empty;
	
	protected float fingerY;
	protected float targetY;
	/// <summary>
	/// UI y the finger rises to when activated; -425 is the lowered position.
	/// </summary>
	public float fingerRaisedPosition = -80f;
	
	protected Vector3 origPoint;
	protected float uiScale;

	//Game start told to user
	public GameObject introUIGroup;
    public GameObject missionTutorialUIGroup;
    public GameObject[] missionTutorialGroup;
    public GameObject missionIntroUIGroup;
	public GameObject[] missionIntroGroup;
	public GameObject missionCompletedUIGroup;
	public GameObject[] missionCompletedGroup;
	public GameObject missionFailedUIGroup;
	
	/// <summary>
	/// Raises fadeTexture's alpha from 0 by speed per second after the delay; speed 2 covers the
	/// fade in about half a second, and the last step can pass 1.
	/// </summary>
	public IEnumerator FadeOut(float delay = 0f, float speed = 1f)
	{
		yield return new WaitForSeconds(delay);
		float a = 0.0f;
		while(a < 1.0f)
		{
			a += Time.deltaTime * speed;
			fadeTexture.alpha = a;
			
			yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// Mirror of FadeOut, lowering alpha from 1 toward 0.
	/// </summary>
	public IEnumerator FadeIn(float delay = 0f, float speed = 1f)
	{
		yield return new WaitForSeconds(delay);
		float a = 1.0f;
		while(a > 0.0f)
		{
			a -= Time.deltaTime * speed;
			fadeTexture.alpha = a;
			
			yield return new WaitForEndOfFrame();
		}
	}
	
	
	void Start()
	{
		// Converts screen pixels to UI units: an activeHeight of 720 on a 1440-pixel screen gives
		// 0.5.
		uiScale = (float)FindObjectOfType<UIRoot>().activeHeight / Screen.height;
		// Screen centre, the origin that UpdateFingerPosition measures the vehicle from.
		origPoint = new Vector3(Screen.width*0.5f, Screen.height*0.5f);
		
		// Handlers bind only to buttons that are assigned, so each button is optional.
		if(gameOverTryAgainButtonGO != null) UIEventListener.Get(gameOverTryAgainButtonGO).onClick += RestartButtonPressed;
        if (gameOverRetryLevelButtonGO != null) UIEventListener.Get(gameOverRetryLevelButtonGO).onClick += RetryButtonPressed;
		if(tapToPlayButtonGO != null) UIEventListener.Get(tapToPlayButtonGO).onClick += StartButtonPressed;
		
		
		if(exitButtonGO != null) UIEventListener.Get(exitButtonGO).onClick += ExitButtonPressed;
		
		NGUITools.SetActive(powerArrow, false);
		
		SetupUI();
	}
	
	protected virtual void SetupUI()
	{
		
	}
	
	public virtual void ResetUI()
	{
		NGUITools.SetActive(introUIGroup, false);
		NGUITools.SetActive(missionIntroUIGroup, false);
		NGUITools.SetActive(missionCountdownUIGroup, false);
		NGUITools.SetActive(missionCompletedUIGroup, false);
		NGUITools.SetActive(missionFailedUIGroup, false);
		NGUITools.SetActive(missionTutorialUIGroup, false);		
		NGUITools.SetActive(powerArrow, false);
		NGUITools.SetActive(fingerArrow, false);
		HideFinger();
		
		// Debug labels show only with showDebug; all three must be assigned here.
		NGUITools.SetActive(scoreLabel.gameObject, showDebug);
		NGUITools.SetActive(distanceLabel.gameObject, showDebug);
		NGUITools.SetActive(powerLabel.gameObject, showDebug);
	}
	
	void Update() 
	{
		if(game != null)
		{
			UpdateFingerPosition();
			
			// handle low power audio and visual cue
			CheckLowPower();
			
			UpdatePowerIndicator();
			UpdateDebugInfo();
			UpdateGameUI();
		}	
	}
	
	protected virtual void UpdateGameUI()
	{
		
	}
	
	public IEnumerator ShowIntro()
	{
		NGUITools.SetActive(introUIGroup, true);
		// Cleared by StartButtonPressed; the intro stays up until then.
		waitingForUser = true;
		
		while(waitingForUser)
		{
			yield return new WaitForEndOfFrame();
		}
		
		NGUITools.SetActive(introUIGroup, false);
	}
	
	public IEnumerator ShowIntroForMission(int mission)
	{
		NGUITools.SetActive(missionIntroUIGroup, true);
		
		// Shows only the entry whose index equals mission; an out-of-range mission leaves every
		// entry hidden.
		for(int i = 0; i < missionIntroGroup.Length; i++)
			NGUITools.SetActive(missionIntroGroup[i], i == mission);
		
		yield return new WaitForSeconds(3f);
		
		NGUITools.SetActive(missionIntroUIGroup, false);
	}
	
	public IEnumerator ShowTutorialForMission(int mission)
	{
        NGUITools.SetActive(missionTutorialUIGroup, true);

        for (int i = 0; i < missionTutorialGroup.Length; i++)
            NGUITools.SetActive(missionTutorialGroup[i], i == mission);

        // Tutorial coroutines are started by name, so mission 0 runs a method named
        // MissionTutorial_1, which must exist on this component.
        currentTutorialCoroutineName = "MissionTutorial_" + (mission + 1);
		tutorialRunning = true;

        StartCoroutine(currentTutorialCoroutineName);

        // Waits until TutorialOver clears tutorialRunning.
        while(tutorialRunning) 
		{
			yield return new WaitForEndOfFrame();	
		}
		
		currentTutorialCoroutineName = string.Empty;
		
		NGUITools.SetActive(missionTutorialUIGroup, false);
		
		yield return new WaitForEndOfFrame();
	}
	
	protected virtual void TutorialOver()
	{
		game.ClearTempEntities();
		game.currentMission.ClearEntities();
		NGUITools.SetActive(powerArrow, false);
		NGUITools.SetActive(fingerArrow, false);
		// Restores the starting power so tutorial use doesn't carry into the mission;
		// ExitTutorialMode also recentres the vehicle's target.
		game.vehicle.PowerRemaining = game.vehicle.MissionStartPowerLevel;
		game.vehicle.ExitTutorialMode();
		DeactivateFinger();
		
		tutorialRunning = false;				
	}
	
	public IEnumerator ShowCountdown()
	{
		NGUITools.SetActive(missionCountdownUIGroup, true);
		// countdownLabel needs at least three entries.
		for(int i = 0; i < 3; i++)
			NGUITools.SetActive(countdownLabel[i], false);
		NGUITools.SetActive(beginLabel, false);
		
		yield return new WaitForSeconds(0.5f);
		game.PlaySound("Begin");
		
		// Labels stay on as they appear, so all three end up showing together, where
		// ShowCountdownSeparate shows one at a time; both take 4.5 seconds.
		NGUITools.SetActive(countdownLabel[0], true);
		yield return new WaitForSeconds(1f);
		NGUITools.SetActive(countdownLabel[1], true);
		yield return new WaitForSeconds(1f);
		NGUITools.SetActive(countdownLabel[2], true);
		yield return new WaitForSeconds(1f);
		NGUITools.SetActive(beginLabel, true);
		yield return new WaitForSeconds(1f);
		NGUITools.SetActive(beginLabel, false);
		
		NGUITools.SetActive(missionCountdownUIGroup, false);
	}	
	
	public IEnumerator ShowCountdownSeparate()
	{
		NGUITools.SetActive(missionCountdownUIGroup, true);
		for(int i = 0; i < 3; i++)
			NGUITools.SetActive(countdownLabel[i], false);
		NGUITools.SetActive(beginLabel, false);
		
		yield return new WaitForSeconds(0.5f);
		game.PlaySound("Begin");
		
		for(int i = 0; i < 3; i++)
			NGUITools.SetActive(countdownLabel[i], i == 0);
		
		yield return new WaitForSeconds(1f);
		
		for(int i = 0; i < 3; i++)
			NGUITools.SetActive(countdownLabel[i], i == 1);
		
		yield return new WaitForSeconds(1f);
		
		for(int i = 0; i < 3; i++)
			NGUITools.SetActive(countdownLabel[i], i == 2);
		
		yield return new WaitForSeconds(1f);
		
		for(int i = 0; i < 3; i++)
			NGUITools.SetActive(countdownLabel[i], false);
		
		NGUITools.SetActive(beginLabel, true);
		
		yield return new WaitForSeconds(1f);
		
		NGUITools.SetActive(beginLabel, false);
		
		NGUITools.SetActive(missionCountdownUIGroup, false);
	}	
	
	public IEnumerator ShowFailure(int mission)
	{
		// Retry shows for any mission after the first, or on the first when no try-again button
		// exists, so the first mission offers only try-again when that button is assigned.
		NGUITools.SetActive(gameOverRetryLevelButtonGO, mission > 0 || gameOverTryAgainButtonGO == null);
        NGUITools.SetActive(missionFailedUIGroup, true);
 
        // Reset to Pending before waiting; the choice made stays readable after the coroutine
        // ends.
        gameOverChoice = GameOverChoice.Pending;

        while (gameOverChoice == GameOverChoice.Pending) 
		{
			yield return new WaitForEndOfFrame();
		}
		
		NGUITools.SetActive(missionFailedUIGroup, false);
	}
	
	public virtual void ShowSuccess(int mission)
	{
		NGUITools.SetActive(missionCompletedUIGroup, true);
		for(int i = 0; i < missionCompletedGroup.Length; i++)
			NGUITools.SetActive(missionCompletedGroup[i], i == mission);
	}
	
	public void HideSuccess()
	{
		NGUITools.SetActive(missionCompletedUIGroup, false);
	}
	
	
	void HidePowerGauge()
	{
		// Slides the gauge down to y -120 over 0.25 s, keeping its x; ShowPowerGauge brings it
		// back to y 70.
		TweenPosition.Begin(powerHolder, 0.25f, new Vector3(powerHolder.transform.localPosition.x, -120f, 0f));
	}
	
	void ShowPowerGauge()
	{
		TweenPosition.Begin(powerHolder, 0.25f, new Vector3(powerHolder.transform.localPosition.x, 70f, 0f));
	}
	
	public void ConfigureForOpeningSequence()
	{
		HidePowerGauge();
		DeactivateFinger();
	}
	
	private IEnumerator HideGaugeAfterMissionComplete(float delay)
	{
		yield return new WaitForSeconds(delay);
		// Hides only if the mission is still Complete after the delay, so a mission that has moved
		// on keeps its gauge.
		if(game.currentMission.stage == OGMission.MissionStage.Complete) HidePowerGauge();
	}

	public void ConfigureForMissionComplete()
	{
		StartCoroutine(HideGaugeAfterMissionComplete(retainGaugeTime));
		DeactivateFinger();
	}
	
	public void ConfigureForGamePlay()
	{
		ShowPowerGauge();
	}
	
	public void ConfigureForMissionFailure()
	{
		HidePowerGauge();	
		DeactivateFinger();
	}
	
	public void ActivateFinger()
	{
		targetY = fingerRaisedPosition;
	}
	
	public void DeactivateFinger()
	{
		targetY = -425f;
	}
	
	public void HideFinger()
	{
		// Snaps as well as targets, so the finger lands at the lowered position at once instead of
		// sliding down.
		targetY = fingerY  = -425f;
	}
	
	protected void UpdateFingerPosition()
	{
		// Moves 500 UI units per second: rising from -425 to -80 takes about 0.69 s.
		fingerY = Mathf.MoveTowards(fingerY, targetY, Time.deltaTime * 500f);
		
		Vector3 heroPoint = Camera.main.WorldToScreenPoint(game.vehicle.transform.position);
		// Vehicle x relative to the screen centre, in UI units: screen x 900 on a 1440-wide screen
		// at uiScale 0.5 gives 90, so the finger sits at 170.
		Vector3 diff = (heroPoint - origPoint)*uiScale;
		
		float x = diff.x + 80f;
		finger.transform.localPosition = new Vector3(x, fingerY, 0f);
		
        // Update the position of the finger arrow
        fingerArrow.transform.localPosition = new Vector3(finger.transform.localPosition.x + 100f, fingerArrow.transform.localPosition.y, 0f);
	}
	
	protected void CheckLowPower()
	{
		bool showPowerLow = false;
		// Warns only during the Playing stage.
		if(game.currentMission != null && game.currentMission.stage == OGMission.MissionStage.Playing && game.PowerIsLow()) 
		{
			showPowerLow = true;	
		}
		
		// Sound changes only when the warning flips, so LowPower starts once for each low spell;
		// the danger texture is refreshed every frame.
		if(showPowerLow != showPowerWarning)
		{
			showPowerWarning = showPowerLow;
			if(showPowerWarning) game.PlaySound("LowPower");
			else game.StopSound("LowPower");
		}
		
		if(powerLowDangerTexture != null)
		{
			NGUITools.SetActive(powerLowDangerTexture.gameObject, showPowerWarning);
		}		
	}
	
	protected virtual void UpdatePowerIndicator()
	{
	}
	
	protected void UpdateDebugInfo()
	{
		if(scoreLabel != null)
		{
			scoreLabel.text = "Score: " + game.GetScore();
		}
		
		if(distanceLabel != null)
		{
			// Blank when no mission is running.
			if(game.currentMission != null)
				distanceLabel.text = "Distance: " + Mathf.RoundToInt(game.currentMission.DistanceTravelled);
			else
				distanceLabel.text = string.Empty;
		}
	}

	protected void ExitButtonPressed(GameObject sender)
	{
		game.PlaySound("ButtonPress");
		
		game.ExitGame();
	}
	
	protected void StartButtonPressed(GameObject sender)
	{
		game.PlaySound("ButtonPress");
		waitingForUser = false;
	}
	
	protected void RestartButtonPressed(GameObject sender)
	{
		game.PlaySound("ButtonPress");
		gameOverChoice = GameOverChoice.RestartGame;
	}
	
	protected void RetryButtonPressed(GameObject sender)
	{
		game.PlaySound("ButtonPress");
		gameOverChoice = GameOverChoice.RetryLevel;
	}

	public GameObject gameOverTryAgainButtonGO;
    public GameObject gameOverRetryLevelButtonGO;
	public GameObject tapToPlayButtonGO;
	
	public GameObject exitButtonGO;
	
	// In game UI
	public UILabel scoreLabel;
	public UILabel distanceLabel;
	
	/// <summary>
	/// Set by ShowIntro and cleared by StartButtonPressed.
	/// </summary>
	protected bool waitingForUser;
	public GameObject powerHolder;
	public UILabel powerLabel;
	public GameObject powerArrow;	
	public UITexture powerLowDangerTexture;
	
	public UITexture fadeTexture;
	
	#region Tutorial
	
	/// <summary>
	/// Set by ShowTutorialForMission and cleared by TutorialOver.
	/// </summary>
	protected bool tutorialRunning;
	
	#endregion

	/// <summary>
	/// Seconds after mission completion before the gauge hides.
	/// </summary>
	public float retainGaugeTime;
	
	/// <summary>
	/// Last warning state, so CheckLowPower acts only on changes.
	/// </summary>
	protected bool showPowerWarning;
}
