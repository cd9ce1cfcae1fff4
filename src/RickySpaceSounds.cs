using UnityEngine;

/// <summary>
/// Holds this game's clips and plays each through a one-line Play_ method that passes its clip to
/// PlaySound. The low-power warning instead uses its own AudioSource, which Play_LowPower starts
/// and Stop_LowPower stops. Several names after Play_ match the strings that the game and mission
/// code pass to PlaySound.
/// </summary>
public class RickySpaceSounds : OGSounds 
{
	public AudioClip pinkStarCaughtSound, alienCaughtSound, blueStarCaughtSound, cometHitSound, cometFlybySound, hatchSound;
	public AudioSource lowFuelSource;
	public AudioClip ohNoLostSound;
	public AudioClip fuelToppedUpSound;
	public AudioClip beginSound, missionCompleteSound, rocketLandingSound;

	void Start()
	{
		// Stops the low-power source at startup so it stays silent until Play_LowPower is called.
		Stop_LowPower();
	}

	public void Play_Begin(){		PlaySound(beginSound); }
	public void Play_MissionComplete(){		PlaySound(missionCompleteSound); }
	public void Play_PinkStarCaught(){		PlaySound(pinkStarCaughtSound); }
	public void Play_AlienCaught(){ 		PlaySound(alienCaughtSound); }
	public void Play_BlueStarCaught(){		PlaySound(blueStarCaughtSound); }
	public void Play_CometHit(){			PlaySound(cometHitSound); }
	public void Play_HatchOpenClose() {		PlaySound(hatchSound); }
	public void Play_OutOfPower() {			PlaySound(ohNoLostSound); }
	public void Play_PowerToppedUp() {		PlaySound(fuelToppedUpSound); }
	public void Play_RocketLanding() { 		PlaySound(rocketLandingSound); }
	public void Play_CometFlyby() {			PlaySound(cometFlybySound); }

	public void Play_LowPower() { 			lowFuelSource.Play(); }
	public void Stop_LowPower() { 			lowFuelSource.Stop(); }
}
