/*
 * Base vehicle state: a lateral target position, a speed easing toward a target, a 0–100 power
 * counter, and a timed delay that holds the vehicle still. No Update is defined here, so these
 * helpers act only when they are called. Power consumption defaults to zero.
 */
using UnityEngine;

public class OGVehicle : MonoBehaviour 
{
	public OGGame game;
	
	protected float currentPos;
	public float targetPos;
	
	public float DefaultSpeed = 1.0f;
	public float MaxSpeed = 10.0f;
	public float Speed;
	public float TargetSpeed;
	public bool Stopped;
	
	public float vehicleTutorialPosition = 2.5f;
	protected bool tutorialMode;
	
	public float MaxHorizontalMovement = 2.0f;
	
	public int MissionStartPowerLevel = 100;
	public int PowerRemaining;
    private int powerLastFrame = -1;
	public int LowPowerThreshold;

	public bool HasLowPower
	{
		get
		{
			// Strictly below: with a threshold of 20, power 20 is not low.
			return PowerRemaining < LowPowerThreshold;
		}
	}

    public virtual float GetCurrentPowerConsumption()
    {
        return 0.0f;
    }
	
	public void EnterTutorialMode()
	{
		tutorialMode = true;
	}
	
	public void ExitTutorialMode()
	{
		tutorialMode = false;
		targetPos = 0f;
	}
	
	public void ForceVehiclePosition(float p)
	{
		targetPos = currentPos = p;
	}
	
	protected void CheckPowerLevel()
	{
		// Clamps to 0–100 whatever MissionStartPowerLevel is; the sound fires only when power
		// changes to 100, and because powerLastFrame starts at -1, also on the first call at full
		// power.
		PowerRemaining = Mathf.Clamp(PowerRemaining, 0, 100);
		
		if(powerLastFrame != PowerRemaining)
		{
			powerLastFrame = PowerRemaining;
			if(PowerRemaining == 100)
			{
				game.PlaySound("PowerToppedUp");
			}
		}
	}
	
	protected void UpdateSpeed()
	{
		if(Stopped)
		{
			Speed = TargetSpeed = 0f;		
		}
		
		// Eases at 2 units per second: going from 0 to a DefaultSpeed of 1 takes half a second.
		Speed = Mathf.MoveTowards(Speed, TargetSpeed, Time.deltaTime*2f);
		
		Speed = Mathf.Clamp(Speed, 0f, MaxSpeed);
	}
	
	protected void HandleUserInput()
	{
		// While the primary button is held, the target follows the pointer's x, negated from the
		// parent's local space.
		if(Input.GetMouseButton(0))
		{
			float mouseX = Input.mousePosition.x;
			float mouseY = Input.mousePosition.y;
			
			// Project mouse position from screen to world coords
			Vector3 worldClick = Camera.main.ScreenToWorldPoint(new Vector3(mouseX, mouseY, Camera.main.transform.position.z));
			
			// World to parent-local coords
			Vector3 localClick = transform.parent.InverseTransformPoint(worldClick);
			
			// Mouse world coords to vehicle local. 
			// UI's 0,0 space is center of UI. Vehicle's is start. They are opposite. 
			// X is right to left.  Y is up to down
			
			targetPos = -localClick.x;
		}	
	}

	public bool Delayed
	{
		get;
		protected set;
	}

    protected float delayStartTime;
    public float DelayLength = 5f;
	
	public virtual void StartDelay()
	{
		Delayed = true;
		delayStartTime = Time.timeSinceLevelLoad;
		TargetSpeed = 0f;
	}
	
	public virtual void StopDelay()
	{
		Delayed = false;
		TargetSpeed = DefaultSpeed;
	}
	
	public virtual void CheckDelay()
	{
		// Example: StartDelay at 10 s with DelayLength 5 holds speed at zero until 15 s, then
		// restores DefaultSpeed.
		if(Time.timeSinceLevelLoad - delayStartTime >= DelayLength)
		{
			StopDelay();
		}
		else
		{
			TargetSpeed = 0f;
		}
	}
}
