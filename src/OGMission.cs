/*
 * Runs one mission's stages. GamePlaySequence advances distance by the vehicle's speed each frame
 * while a parallel PowerUsage coroutine drains power, ending as Failed or Complete.
 * MissionCompleteSequence then shows the completion object until a tap or five seconds pass.
 * Subclasses hook in through the empty virtual methods; entities live under entityHolder and are
 * destroyed on setup and after play.
 */
using UnityEngine;
using System.Collections;

public class OGMission : MonoBehaviour 
{
	public enum MissionStage
	{
		Tutorial,
		Intro,
		Playing,
		Complete, 
		Failed
	}
	
	public OGGame game;
	public GameObject entityHolder;
	public int MissionNumber;
	public string MissionTitle;
	public string MissionText;

	public float powerBurnRate = 1f;
	public float DistanceToDestination = 100f;
	public float DistanceTravelled { get; protected set; }
	public float DistanceLeft 
	{
		// Goes negative once travel passes the destination.
		get { return DistanceToDestination - DistanceTravelled; }
	}
	
	public MissionStage stage;
	
	public GameObject missionComplete;
	public TapButton missionCompleteButton;
	public bool pauseBeforeNextMission;
	
	private void Awake()
	{
		// The tap handler is bound once here, so it ends the pause in every
		// MissionCompleteSequence.
		if(missionCompleteButton != null) missionCompleteButton.OnTap += HandleOnTap;
		
		ClearEntities();
		
		SetMissionCompleteActive(false);
		MissionSetup();
	}

    protected void HandleOnTap()
    {
        pauseBeforeNextMission = false;
        game.PlaySound("ButtonPress");
    }

    protected virtual void MissionSetup()
	{
	}

	
	public virtual void ResetGamePlay()
	{
		
	}

    public virtual void SetDestinationActive(bool a)
    {

    }

    public IEnumerator GamePlaySequence()
	{
        ResetGamePlay();
		
		SetDestinationActive(true);
		stage = MissionStage.Playing;
		
		float gameplayStartTime = Time.realtimeSinceStartup;
		
		PreGameplay();
		
		StartCoroutine(PowerUsage(powerBurnRate));

		// Failure is checked first, so running out of power on the arrival frame counts as
		// failure; distance still grows on the frame the stage changes.
		while(stage == MissionStage.Playing)
		{
			// Check for Mission Failure
			if(game.GetPowerRemaining() <= 0)
			{
				stage = MissionStage.Failed;
			}
			// Check for Mission Success
			else if(DistanceTravelled >= DistanceToDestination)
			{
				stage = MissionStage.Complete;
			}
			
			DistanceTravelled += game.vehicle.Speed * Time.deltaTime;
			
			yield return new WaitForEndOfFrame();
		}
		
		PostGameplay();
		
		ClearEntities();
		
		float gameplayStopTime = Time.realtimeSinceStartup;
		float gameplayTime = gameplayStopTime - gameplayStartTime;
		// Uses real time, so changes to the time scale don't affect the recorded seconds.
		long gameplaySeconds = Mathf.RoundToInt(gameplayTime);
		game.RecordGameAnalyticsEvent("PlayedMission", "Mission " + MissionNumber, gameplaySeconds);
	}
	
	protected virtual void PreGameplay()
	{
		
	}
	
	protected virtual void PostGameplay()
	{
		
	}
	
	public IEnumerator MissionCompleteSequence(bool fadeIn)
	{
		PreMissionComplete();
		
		// Cleared by HandleOnTap; only waited on when a button is assigned, otherwise the wait is
		// a fixed five seconds.
		pauseBeforeNextMission = true;
		
		SetMissionCompleteActive(true);	
		if(fadeIn)
		{
			StartCoroutine(game.gameUI.FadeIn(0f, 1f));
		}
		
		// Wait for amount
		if(missionCompleteButton == null)
		{
			yield return new WaitForSeconds(5f);
		}
		else while(pauseBeforeNextMission) yield return new WaitForEndOfFrame();
		
		SetMissionCompleteActive(false);
		
		PostMissionComplete();
	}
	
	protected virtual void PreMissionComplete()
	{
		
	}
	
	protected virtual void PostMissionComplete()
	{
		
	}
	
	public virtual IEnumerator EndOfMissionAnimationSequence()
	{
		yield break;
	}
	
	protected void SetMissionCompleteActive(bool a)
	{
		if(missionComplete != null)
			missionComplete.SetActive(a);
	}
	
	public virtual void HitEntity(Entity ent)
	{
	}
	
	public virtual void CaughtEntity(Entity ent)
	{
	}
	
	public void ClearEntities()
    {
		// Destroy removes the children at the end of the frame, so they remain until then.
		foreach(Transform child in entityHolder.transform)
		{
			Destroy(child.gameObject);
		}
	}

	protected IEnumerator PowerUsage(float burnRate)
    {
		while (stage == MissionStage.Playing)
        {
			if(game.vehicle.Stopped)
			{
				yield return new WaitForEndOfFrame();	
				continue;
			}
			
			float fuelConsumption = game.vehicle.GetCurrentPowerConsumption();

            if (fuelConsumption > 0f)
            {
                // One power unit per tick: burnRate 1 and consumption 2 give 0.5 s, draining 100
                // units in 50 s; the stage is rechecked only after each wait.
                float fuelTickTime = 1f / (burnRate * fuelConsumption);
                yield return new WaitForSeconds(fuelTickTime);
				game.vehicle.PowerRemaining -= 1;

            }
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}
    }
}
