using UnityEngine;
using System.Collections;

public class OGGame : MonoBehaviour
{
	public string GameName;

	// Coloring books are determined by the app.  This script will apply the texture in
	// ColARManager to these materials when it appears.
	public Material[] materialsToApplyColoring;

	public OGGameUI gameUI;
	public OGSounds sounds;

	public OGVehicle vehicle;
	public OGMission[] missions;
	protected int currentMissionIndex = 0;
	protected int missionToStartOn = 0; // 0 is the very first mission (zero-based).

	public GameObject tempEntitiesHolder;
	public bool fadeInOnOtherLevels;
	public bool fadeInOnFinalLevel = true;
	public string associatedPageCode;
	
	public OGMission currentMission { get; protected set; }
	
	public void ClearTempEntities()
	{
		// Destroy takes effect at the end of the frame, so destroying while iterating the children
		// is allowed.
		foreach(Transform child in tempEntitiesHolder.transform)
		{
			GameObject.Destroy(child.gameObject);
		}
	}
	
	void Update()
	{
		// Testing shortcut - complete the mission.
		// Not for players!
		if(Input.GetKeyDown(KeyCode.Space) && currentMission != null)
		{
			// Forcing Complete ends the current mission as a success on the next check.
			currentMission.stage = OGMission.MissionStage.Complete;
		}
		
		GameUpdate();
	}

	public void ApplyColoring()
	{
		// Coloring book stuff.  We'll check the app's current running page,
		// and set up ourselves the right coloring page and coloring weight.

		float officialWeight = 1f; // Unity quads default to official coloring.  These are our original games.
		Texture2D coloringPage = null;

		// On other platforms the page stays null and the weight stays 1.
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// Figure out the coloring weight
			string weight = PlayerPrefs.GetString(associatedPageCode + "_vrtexture", "official");
			// Any stored value other than "official" gives a weight of 0.
			officialWeight = (weight == "official")? 1f : 0f;

			// Find the matching coloring page and grab its current texture, which may be updated by the child.
			if(ColARManager.Instance != null)
			{
				// This type of call returns a ColARPage object, not a ColARPage_CC object,
				// so we'll need to cast it.
				ColARPage page = ColARManager.Instance.FindPageByCode(associatedPageCode) as ColARPage;
				if(page != null)
					coloringPage = page.ExtractedTexture;
			}
		}

		Logger.Log(this, "Official coloring weight for game: " + officialWeight);

		// Apply the weight and page to anything that is allowed to use the overlay material.
		for(int i=0; i<materialsToApplyColoring.Length; i++)
		{
			// When no page was found, this sets the texture to null.
			materialsToApplyColoring[i].mainTexture = coloringPage;
			materialsToApplyColoring[i].SetFloat("_OfficialWeight", officialWeight);

			Logger.Log(this, "Applied texture and official color weight to material: " + materialsToApplyColoring[i].name);
		}
	}

	protected virtual void GameUpdate()
	{
	}
	
	protected void ActivateMission(int m)
	{
		// Set the current mission reference, and send a mission active
		// message to all missions.
		
		currentMissionIndex = m;
		// m must be a valid index into missions.
		currentMission = missions[currentMissionIndex];
		
		for(int i=0; i<missions.Length; i++)
			NGUITools.SetActive(missions[i].gameObject, (i == currentMissionIndex));
	}

	// Start is called before OpeningSequence, with the option to add more sequences or things first.
	virtual protected void PreOpeningSequence()
	{
	}

	// Start is called before OpeningSequence, with the option to make stuff happen after.
	virtual protected void PostOpengingSequence()
	{
	}

	// This is a coroutine setup designed to be overridden by a specific game (Baloon Ride, etc.)
	virtual protected IEnumerator OpeningSequence()
	{
	    yield break;
	}

	// This could be overridden by a special sequence in a specific game, but in most cases
	// the sort of high level steps will be similar.
	protected IEnumerator GameSequence()
	{

		RecordGameAnalyticsEvent("GameStarted", "");

		yield return StartCoroutine(OpeningSequence());
		
		// Don't exit the game until it times out (which it shouldn't)!
		// Go from mission 0 to the last.
		
		while(true)
		{
			int m = missionToStartOn;

			// m advances only on Complete, so a failure followed by RetryLevel replays the same
			// mission. RestartGame goes to 0, not missionToStartOn.
			while(m < missions.Length)
			{
				yield return StartCoroutine(MissionSequence(m));
				
				// If the stage is neither Complete nor Failed, m is unchanged and the same mission
				// runs again at once.
				if(currentMission.stage == OGMission.MissionStage.Complete)
				{
					// Handle the coloring overlay for each completed mission.
					gameUI.ConfigureForMissionComplete();
					
					PlaySound("MissionComplete");

					// The label reads like "Mission 2", taken from the mission's own number.
					RecordGameAnalyticsEvent("MissionComplete", "Mission " + currentMission.MissionNumber);

					// If this is the last mission of the level, the mission's own complete
					// sequence will decide whether to fade to the next page within the game.
					if(m == missions.Length - 1)
					{
						yield return StartCoroutine(EndOfGameSequenceBeforeUI());
						
						gameUI.ShowSuccess(currentMissionIndex);
						yield return StartCoroutine(currentMission.MissionCompleteSequence(fadeInOnFinalLevel));
						gameUI.HideSuccess();
						
						yield return StartCoroutine (EndOfGameSequenceAfterUI());
					}
					else
					{
						// Don't fade in on the success page; do other vehicle stuff after the POPUP
						// to show off the coloring page.

						yield return StartCoroutine(currentMission.EndOfMissionAnimationSequence());

						gameUI.ShowSuccess(currentMissionIndex);
						yield return StartCoroutine(currentMission.MissionCompleteSequence(fadeInOnOtherLevels));
						gameUI.HideSuccess();
					}

					m++;
				}
				else if(currentMission.stage == OGMission.MissionStage.Failed)
				{
					// Any time we display a gameover scene, we allow retry to the same level or restart
					// the last level (derived from each game).

					RecordGameAnalyticsEvent("MissionFailed", "Mission " + currentMission.MissionNumber);
					
					yield return StartCoroutine(OutOfPowerSequence());
					yield return StartCoroutine(gameUI.ShowFailure(currentMissionIndex));
					
					// Any other choice also leaves m unchanged and retries the same mission.
					switch(gameUI.gameOverChoice)
					{
						case OGGameUI.GameOverChoice.RestartGame:
							Logger.Log(this, "User chose to restart entire game");
							m = 0;
							break;
						
						case OGGameUI.GameOverChoice.RetryLevel:
							Logger.Log(this, "User chose to retry same level");
							break;
					}
				}
			}
		}
	}
	
	// By default, we show the highlighted core mission scene, play the default mission, and wait for it to complete or fail.
	virtual protected IEnumerator MissionSequence(int m)
	{
		yield break;
	}
	
	virtual protected IEnumerator OutOfPowerSequence()
	{
		yield break;
	}
	
	virtual protected IEnumerator EndOfGameSequenceBeforeUI()
	{
		yield break;
	}
	
	virtual protected IEnumerator EndOfGameSequenceAfterUI()
	{
		yield break;
	}

	virtual public int GetPowerRemaining()
	{
		return 0;
	}

	virtual public bool PowerIsLow()
	{
		return false;
	}

	virtual public int GetScore()
	{
		return 0;
	}
	
	public void HitEntity(Entity ent)
	{
		// Send the message to the current mission (which contains temp entities, such as balloon boxes).
		currentMission.HitEntity(ent);
	}

	public void CaughtEntity(Entity ent)
	{
		// Send the message to the current mission (which contains temp entities, such as balloon boxes).
		currentMission.CaughtEntity(ent);
	}
	
	public void PlaySound(string snd)
	{
		// We pre-append Play_ and send the message to our relevant child sounds class.
		sounds.SendMessage("Play_" + snd, SendMessageOptions.DontRequireReceiver);
	}

	public void StopSound(string snd)
	{
		// We pre-append Stop_ and send the message to our relevant child sounds class.
		sounds.SendMessage("Stop_" + snd, SendMessageOptions.DontRequireReceiver);
	}
	
	protected void LinkEntities(GameObject obj)
	{
		// By default this skips inactive children, so entities under inactive objects keep no game
		// reference.
		Entity[] ents = obj.GetComponentsInChildren<Entity>();
		foreach(Entity ent in ents)
		{
			ent.game = this;
		}
		
		return;
	}

	public void ExitGame()
	{
		RecordGameAnalyticsEvent("GameExit", "");

		// Desktop builds quit the app, and any other platform unlocks from the page instead.
		if(Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer)
			Application.Quit();
		else
			ColARManager.Instance.UnlockFromPage();
	}

	public void RecordGameAnalyticsEvent(string action, string label, long value = 0)
	{
		AnalyticsManager analytics = AnalyticsManager.Instance;
		// With no analytics manager, the event is dropped and not logged either.
		if(analytics == null)
			return;

		// Category is always the associated page's name (SanAntonio, WindWatcher, BaloonBasket, Carnevale...)
		// The reason why we set this here rather than using the page directly is for repeatability when
		// we use this file for new games in the future.

		string category = "Game - " + GameName;

		// Record the event in Google Analytics.
		analytics.RecordGoogleAnalyticsEvent(category, action, label, value);
		
		Logger.Log(this, "Game analytics event: " + category + ", " + action + ", " + label + ", " + value);
	}


}
