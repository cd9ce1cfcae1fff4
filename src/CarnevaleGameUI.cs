/*
 * Extends the base game UI with a lantern power meter, confetti on success, a lantern-went-out
 * sequence on failure and three scripted tutorials. Each tutorial spawns a sample object through
 * CarnevaleGame, swings the vehicle side to side for 5 s and then calls TutorialOver, which also
 * stops the tutorial rowing sound. Skip buttons wired in SetupUI stop the tutorial coroutine whose
 * name is recorded and end the tutorial at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarnevaleGameUI : OGGameUI 
{
    public GameObject m1TutStep1;
    public GameObject m1TutStep2;
    public GameObject m2TutStep1;
    public GameObject m3TutStep1;
    public GameObject m1SkipTutButton;
    public GameObject m2SkipTutButton;
    public GameObject m3SkipTutButton;
    public CarnevaleLantern lantern;

    public GameObject lanternWentOutGO;
    public UITexture confettiTexture;

    public UITexture lanternGlowTexture;
    public UITexture lanternGoneOutTexture;
    /// <summary>
    /// Maps the elapsed fraction of the 6 s lantern-out animation to glow alpha; by default it is
    /// linear from 0 to 1.
    /// </summary>
    public AnimationCurve lanternFadeCurve = AnimationCurve.Linear(0,0, 1,1);

    public override void ResetUI()
    {
        base.ResetUI();
        ShowLanternWentOut(false);

        confettiTexture.enabled = false;
    }

    /// <summary>
    /// Calls the base first, then turns off the rowing sound that each tutorial turned on.
    /// </summary>
    protected override void TutorialOver()
    {
        base.TutorialOver();
        ((CarnevaleGame)game).carnevaleFloat.EnableTutorialRowingSound(false);
    }

    protected override void SetupUI()
    {
        if(m1SkipTutButton != null)
        {
            // UIEventListener.Get attaches a listener to the button, and all three buttons share
            // one handler.
            UIEventListener.Get(m1SkipTutButton).onClick += SkipTutorialButtonPressed;
        }

        if(m2SkipTutButton != null)
        {
            UIEventListener.Get(m2SkipTutButton).onClick += SkipTutorialButtonPressed;
        }

        if(m3SkipTutButton != null)
        {
            UIEventListener.Get(m3SkipTutButton).onClick += SkipTutorialButtonPressed;
        }
    }

    public override void ShowSuccess(int mission)
    {
        base.ShowSuccess(mission);
        StartCoroutine(ShowerConfetti());
        lantern.Sparkle(3f);
    }

    public IEnumerator ShowerConfetti()
    {
        // Resets the scroll offset and hides the texture before enabling it, so every shower
        // starts from the same state.
        confettiTexture.uvRect = new Rect(0,0,1,1);
        confettiTexture.alpha = 0f;
        confettiTexture.enabled = true;
        float t = 0f;

        // For 4 s the alpha rises by 2 per second, reaching full after 0.5 s, and the v offset
        // grows by 0.2 per second, about 0.8 in total.
        while(t < 4f)
        {
            t += Time.deltaTime;

            if(confettiTexture.alpha < 1.0f)
            {
                confettiTexture.alpha += Time.deltaTime * 2f;
            }

            confettiTexture.uvRect = new Rect(0f,confettiTexture.uvRect.y + Time.deltaTime * 0.2f,1f,1f);

            yield return new WaitForEndOfFrame();
        }

        // Then the texture fades at 5 per second, about 0.2 s from full.
        while(confettiTexture.alpha > 0f)
        {
            confettiTexture.alpha -= Time.deltaTime * 5f;
            yield return new WaitForEndOfFrame();
        }

        confettiTexture.enabled = false;
    }

    void SkipTutorialButtonPressed(GameObject sender)
    {
        Logger.Log(this, "Skip tutorial");
        game.PlaySound("ButtonPress");

        // Stop any tutorials/intros
        if(currentTutorialCoroutineName != "")
        {
            StopCoroutine(currentTutorialCoroutineName);
        }
        TutorialOver();
    }

    protected override void UpdatePowerIndicator()
    {
        int powerRemaining = game.GetPowerRemaining();

        // Power from 0 to 100 maps to lantern strength 0 to 1, so 50 gives 0.5; the lantern clamps
        // anything outside that range.
        lantern.strength = (float)(powerRemaining / 100f);
        powerLabel.text = powerRemaining.ToString();
    }

    IEnumerator MissionTutorial_1()
    {
        CarnevaleGame c_game = (CarnevaleGame)game;
        CarnevaleMission c_mission = (CarnevaleMission)game.currentMission;

        // We want the differential sound on in the tutorial
        c_game.carnevaleFloat.EnableTutorialRowingSound(true);

            NGUITools.SetActive(m1TutStep1, true);
            NGUITools.SetActive(m1TutStep2, false);

            // Fixed at 50 for the demo, so the lantern shows half strength.
            game.vehicle.PowerRemaining = 50;

        ActivateFinger();
        game.vehicle.EnterTutorialMode();
            NGUITools.SetActive(fingerArrow.gameObject, true);

        // Spawn some floats to show wiggling
        GameObject lanternGO = c_game.SpawnLantern(game.tempEntitiesHolder, new Vector3(c_mission.vehicleTutorialPosition, 0f, 50f));
        Entity ent = lanternGO.GetComponent<Entity>();

        // Wiggle
        float elapsed = 0f;
        while(elapsed < 5f)
        {
            // The target swings as a sine of level time between ±MaxHorizontalMovement with a
            // period of about 3.14 s, so 5 s covers about 1.6 swings.
            game.vehicle.targetPos = Mathf.Sin(Time.timeSinceLevelLoad * 2) * Mathf.Abs(game.vehicle.MaxHorizontalMovement);

            elapsed += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        NGUITools.SetActive(fingerArrow.gameObject, false);
        // The float settles at the tutorial position before the next step is shown.
        game.vehicle.targetPos = c_mission.vehicleTutorialPosition;
        yield return new WaitForSeconds(1f);

            NGUITools.SetActive(m1TutStep1, false);
            NGUITools.SetActive(m1TutStep2, true);
            NGUITools.SetActive(powerArrow, true);

        yield return new WaitForSeconds(5f);
        TutorialOver();
    }

    IEnumerator MissionTutorial_2()
    {
        CarnevaleGame c_game = (CarnevaleGame)game;
        CarnevaleMission c_mission = (CarnevaleMission)game.currentMission;

        // We want the differential sound on in the tutorial
        c_game.carnevaleFloat.EnableTutorialRowingSound(true);

        NGUITools.SetActive(m3TutStep1, true);
        game.vehicle.PowerRemaining = 50;

        ActivateFinger();
        game.vehicle.EnterTutorialMode();

        // Spawn some floats to show wiggling
        GameObject flagGateGO = c_game.SpawnFlagGate(game.tempEntitiesHolder, new Vector3(0f, 0f, 75f));
        Entity ent = flagGateGO.GetComponent<Entity>();
        // Only the gate's speed is set here; the lantern and floats in the other tutorials keep
        // the prefab's speed.
        ent.speed = 2f;

        NGUITools.SetActive(fingerArrow.gameObject, true);

        // Wiggle
        float elapsed = 0f;
        while(elapsed < 5f)
        {
            game.vehicle.targetPos = Mathf.Sin(Time.timeSinceLevelLoad * 2) * Mathf.Abs(game.vehicle.MaxHorizontalMovement);
 
            elapsed += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        NGUITools.SetActive(fingerArrow.gameObject, false);
        game.vehicle.targetPos = c_mission.vehicleTutorialPosition;
        yield return new WaitForSeconds(6f);
        TutorialOver();
    }

    IEnumerator MissionTutorial_3()
    {
        CarnevaleGame c_game = (CarnevaleGame)game;
        CarnevaleMission c_mission = (CarnevaleMission)game.currentMission;

        // We want the differential sound on in the tutorial
        c_game.carnevaleFloat.EnableTutorialRowingSound(true);

        NGUITools.SetActive(m2TutStep1, true);
        // Unlike the other two tutorials, power starts at the vehicle's mission start level rather
        // than 50.
        game.vehicle.PowerRemaining = game.vehicle.MissionStartPowerLevel;

        ActivateFinger();
        game.vehicle.EnterTutorialMode();

        // Spawn some floats to show wiggling
        GameObject otherFloatGO = c_game.SpawnOtherFloat(game.tempEntitiesHolder, new Vector3(0f, 0f, 30f));
        otherFloatGO = c_game.SpawnOtherFloat(game.tempEntitiesHolder, new Vector3(1f, 0f, 40f));
        otherFloatGO = c_game.SpawnOtherFloat(game.tempEntitiesHolder, new Vector3(-0.5f, 0f, 35f));

        NGUITools.SetActive(fingerArrow.gameObject, true);

        // Wiggle
        float elapsed = 0f;
        while(elapsed < 5f)
        {
            game.vehicle.targetPos = Mathf.Sin(Time.timeSinceLevelLoad * 2) * Mathf.Abs(game.vehicle.MaxHorizontalMovement);

            elapsed += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        NGUITools.SetActive(fingerArrow.gameObject, false);
        game.vehicle.targetPos = c_mission.vehicleTutorialPosition;
        yield return new WaitForSeconds(5f);
        TutorialOver();
    }

    public void ShowLanternWentOut(bool s)
    {
        lanternWentOutGO.SetActive(s);
    }

    public IEnumerator LanternWentOut()
    {
        // Glow alpha follows the curve over 6 s while the gone-out image is tinted from white
        // toward mid-grey by 1 - s; with the default linear curve, at t = 3 s s is 0.5 and the
        // tint is 0.75 grey.
        Color c1 = Color.white;
        Color c2 = new Color(0.5f,0.5f,0.5f,1f);
        lanternGoneOutTexture.color = c1;
        lanternGlowTexture.alpha = 1f;
        ShowLanternWentOut(true);

        // The screen fades in with the glow fully on, before the 6 s animation starts.
        yield return StartCoroutine(FadeIn(0f, 2f));

        float t = 0f;
        float duration = 6f;

        while(t < duration)
        {
            float e = t / duration;
            float s = lanternFadeCurve.Evaluate(e);

            lanternGlowTexture.alpha = s;
            t += Time.deltaTime;
            lanternGoneOutTexture.color = Color.Lerp(c1, c2, 1f - s);

            yield return new WaitForEndOfFrame();
        }

        yield return StartCoroutine(FadeOut(0f, 2f));
        // Hidden after the fade-out, so the caller continues on a black screen.
        ShowLanternWentOut(false);
    }
}
