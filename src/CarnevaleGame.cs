/*
 * Runs the carnival float game by overriding the base game's hooks for score, power and the
 * opening, mission, out-of-power and end-of-game sequences. For each sequence it switches the
 * active scene root and light group and moves the main camera. Start makes the float the vehicle,
 * finds the game UI, hooks the restart button and then starts the inherited GameSequence
 * coroutine. Each sequence yields on UI coroutines such as fades, tutorials and countdowns, so its
 * steps run strictly in order. The Spawn overloads create lanterns, other floats and flag gates
 * under a holder. GameUpdate slides an active finish line toward the camera.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CarnevaleGame : OGGame
{
    public CarnevaleFloat carnevaleFloat;
    public CarnevaleEnvironment carnevaleEnvironment;
    public GameObject introSceneGO;
    public GameObject gamePlayGO;
    public GameObject endSceneGO;
    public GameObject introSceneLightsGroup;
    public GameObject gamePlayLightsGroup;
    public GameObject endSceneLightsGroup;
    public Light light1;
    public Light light2;
    public Color light1ColorGame;
    public Color light1ColorFail;
    public Color light2ColorGame;
    public Color light2ColorFail;
    /// <summary>
    /// SetLightsForGameplay uses the Game values and SetLightsForFailure uses the Fail values; the
    /// intro and end scenes only toggle light groups and leave both lights as they were.
    /// </summary>
    public float light1IntensityGame = 0.5f;
    public float light1IntensityFail = 0.3f;
    public float light2IntensityGame = 0.5f;
    public float light2IntensityFail = 0.3f;
    public GameObject lanternPrefab;
    /// <summary>
    /// GetScore reports this value, and nothing in this class changes it.
    /// </summary>
    public int LanternsCollected = 0;
    /// <summary>
    /// The three Spawned counters have private setters and are only incremented here, so object
    /// names keep counting up across missions.
    /// </summary>
    public int LanternsSpawned { get; private set; }
    public GameObject otherFloatPrefab;
    public Vector3 lanternScale = new Vector3(1f, 1f, 1f);
    public int OtherFloatsSpawned { get; private set; }
    public GameObject flagGatePrefab;
    public Vector3 otherFloatScale = new Vector3(1f, 1f, 1f);
    public int FlagGatesSpawned { get; private set; }
    public Vector3 flagGateScale = new Vector3(1f, 1f, 1f);
    public GameObject finishLineGO;
    public bool finishLineActive { get; private set; }
    /// <summary>
    /// Half-width of the random x range for lanterns and other floats; flag gates use the narrower
    /// flagGateSpawnRange.
    /// </summary>
    float spawnRange = 1.75f;
    float flagGateSpawnRange = 1.2f;
    /// <summary>
    /// Gameplay camera pose, filled in by Start and restored by ResetCameraPose after each sequence
    /// that moves the camera.
    /// </summary>
    Vector3 initialCameraPosition;
    Quaternion initialCameraRotation;
    float initialCameraFOV;
    public GameObject introSceneCameraTrackGO;
    public GameObject endSceneCameraTrackGO;

    public TapButton restartGameButton;
    /// <summary>
    /// Set once the end scene's flythrough finishes and cleared by HandleOnTap;
    /// EndOfGameSequenceAfterUI polls it every frame.
    /// </summary>
    bool waitingToRestartGame = false;

    void Start()
    {
        ApplyColoring();

        missionToStartOn = 0;

        initialCameraPosition = new Vector3(0f,3f,-8f);
        initialCameraRotation = Quaternion.Euler(10f,0f,0f);
        initialCameraFOV = 40f;
        // The three initial values must be set before this call, which reads them.
        ResetCameraPose();

        // Later sequences call ForceVehiclePosition and EnterTutorialMode on vehicle, so it is
        // assigned before GameSequence starts below.
        vehicle = carnevaleFloat;
        gameUI = (OGGameUI)GameObject.FindObjectOfType<CarnevaleGameUI>();
        // The UI needs this back-reference because its tutorials and power indicator call into the
        // game.
        gameUI.game = this;
        gameUI.ResetUI();

        if(restartGameButton != null)
        {
            restartGameButton.OnTap += HandleOnTap;
        }

        // Start playing the main music
        sounds.SendMessage("Music_On", SendMessageOptions.DontRequireReceiver);

        StartCoroutine(gameUI.FadeIn(0f, 1f));

        // Started last, after the vehicle, UI and sounds are set up, and runs alongside the
        // fade-in started just above.
        StartCoroutine(GameSequence());

        // Separate from anything else
        endSceneGO.transform.position = Vector3.zero;
        endSceneGO.SetActive(false);
    }

    protected void HandleOnTap()
    {
        waitingToRestartGame = false;
        // Clearing the flag ends the wait loop in EndOfGameSequenceAfterUI on its next frame.
        PlaySound("ButtonPress");
    }

    void SetLightsForGameplay()
    {
        gamePlayLightsGroup.SetActive(true);
        endSceneLightsGroup.SetActive(false);
        introSceneLightsGroup.SetActive(false);
        light1.color = light1ColorGame;
        light2.color = light2ColorGame;
        light1.intensity = light1IntensityGame;
        light2.intensity = light2IntensityGame;
    }

    /// <summary>
    /// Same light groups as gameplay; only the colour and intensity of the two lights differ.
    /// </summary>
    void SetLightsForFailure()
    {
        gamePlayLightsGroup.SetActive(true);
        endSceneLightsGroup.SetActive(false);
        introSceneLightsGroup.SetActive(false);
        light1.color = light1ColorFail;
        light2.color = light2ColorFail;
        light1.intensity = light1IntensityFail;
        light2.intensity = light2IntensityFail;
    }

    void SetLightsForEndScene()
    {
        gamePlayLightsGroup.SetActive(false);
        endSceneLightsGroup.SetActive(true);
        introSceneLightsGroup.SetActive(false);
    }

    void SetLightsForIntroScene()
    {
        gamePlayLightsGroup.SetActive(false);
        endSceneLightsGroup.SetActive(false);
        introSceneLightsGroup.SetActive(true);
    }

    void ResetCameraPose()
    {
        Camera.main.transform.position = initialCameraPosition;
        Camera.main.transform.rotation = initialCameraRotation;
        Camera.main.fieldOfView = initialCameraFOV;
    }

    /// <summary>
    /// The extra -90 degree turn about the local up axis points the camera along the track object's
    /// local negative X axis rather than its Z axis; callers repeat this every frame while the
    /// track object animates.
    /// </summary>
    void MatchCameraToGameObject(GameObject go, float fov)
    {
        Camera.main.fieldOfView = fov;
        Camera.main.transform.position = go.transform.position;
        Camera.main.transform.rotation = go.transform.rotation * Quaternion.AngleAxis(-90, Vector3.up);
    }

    public override int GetPowerRemaining()
    {
        return carnevaleFloat.PowerRemaining;
    }

    public override bool PowerIsLow()
    {
        return carnevaleFloat.HasLowPower;
    }

    public override int GetScore()
    {
        return LanternsCollected;
    }

    protected override void GameUpdate()
    {
        // Moves the line toward the camera along -Z by the vehicle's speed per second; for
        // example, at speed 4 a 0.02 s frame moves it 0.08 units.
        if(finishLineActive)
        {
            finishLineGO.transform.Translate(new Vector3(0f,0f,-1f * Time.deltaTime * vehicle.Speed));
        }
    }

    protected override IEnumerator MissionSequence(int m)
    {
        // Start the rowing music
        CarnevaleGameSounds snds = (CarnevaleGameSounds)this.sounds;
        // The clip is swapped only when it differs and played only when stopped, so a loop already
        // running from an earlier mission continues instead of restarting.
        if(snds.musicSource.clip != snds.gameMusicLoop)
        {
            snds.musicSource.clip = snds.gameMusicLoop;
        }
        if(!snds.musicSource.isPlaying)
        {
            snds.musicSource.Play();
        }
        sounds.SendMessage("Music_On", SendMessageOptions.DontRequireReceiver);

        // Do this in case we came from the intro
        SetLightsForGameplay();

        // Show the float and start the battery meter down
        gamePlayGO.SetActive(true);
        carnevaleFloat.ShowFloat(true);
        carnevaleFloat.ShowFailedFloat(false);

        // Activate the mission
        ActivateMission(m);
        currentMission.ResetGamePlay();

        gameUI.ResetUI();
        gameUI.ConfigureForGamePlay();

        HideFinishLine();

        vehicle.ForceVehiclePosition(0);

        // Tutorial sequence. Called 1st
        currentMission.stage = OGMission.MissionStage.Tutorial;
        yield return StartCoroutine(gameUI.ShowTutorialForMission(currentMissionIndex));

        // The game rowing sound stays on from after the tutorial until GamePlaySequence returns at
        // the end of this coroutine.
        carnevaleFloat.EnableGameRowingSound(true);

        // Intro sequence. Called 2nd
        currentMission.stage = OGMission.MissionStage.Intro;
        yield return StartCoroutine(gameUI.ShowIntroForMission(currentMissionIndex));

        // Show the countdown and start spwaning the lanterns
        yield return StartCoroutine(gameUI.ShowCountdownSeparate());

        // Main gameplay. Called 3rd
        yield return StartCoroutine(currentMission.GamePlaySequence());

        carnevaleFloat.EnableGameRowingSound(false);
    }

    protected override IEnumerator OutOfPowerSequence()
    {
        CarnevaleGameUI cui = (CarnevaleGameUI)this.gameUI; 
        CarnevaleGameSounds snds = (CarnevaleGameSounds)this.sounds;

        // Music_Off only lowers the target volume, and the sounds component eases the volume down
        // at 0.25 per second while the screen fades out.
        snds.Music_Off();

        // Stop the lantern from sparkling
        currentMission.SetDestinationActive(false);

        yield return StartCoroutine(gameUI.FadeOut(0f, 1f));

        // Out of power
        HideFinishLine();
        // This reset of finish line, UI and vehicle happens while the screen is faded out, so the
        // player does not see it.
        gameUI.ConfigureForMissionFailure();
        vehicle.ForceVehiclePosition(0);
        vehicle.Stopped = true;
        vehicle.EnterTutorialMode();

        // Disable floating and restore column etc.
        endSceneGO.SetActive(false);
        // Both scene roots are off while the lantern-out UI plays, so only the UI is visible.
        gamePlayGO.SetActive(false);

        // Start the fail music
        snds.musicSource.clip = snds.failMusic;
        snds.musicSource.Play();
        snds.Music_On();

        // Show the lantern going out
        yield return StartCoroutine(cui.LanternWentOut());

        // Reconnect the float and show it falling
        gamePlayGO.SetActive(true);
        // The failed float replaces the normal one for the closing shots.
        carnevaleFloat.ShowFloat(false);
        carnevaleFloat.ShowFailedFloat(true);
        carnevaleFloat.ShowFailedLoop1();
        // Three shots follow, each with the camera nearer (z -2.5, -1.7, then -1.25) and lower,
        // and each fading in for 2 s, holding 1 s and fading out for 2 s.
        Camera.main.transform.position = new Vector3(0f,1f,-2.5f);

        // Set the lights to red
        SetLightsForFailure();

        yield return new WaitForSeconds(0.5f);
        yield return StartCoroutine(gameUI.FadeIn(0f, 2f));
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(gameUI.FadeOut(0f, 2f));

        // Another loop
        Camera.main.transform.position = new Vector3(0f,0.85f,-1.7f);
        yield return new WaitForSeconds(0.25f);
        yield return StartCoroutine(gameUI.FadeIn(0f, 2f));
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(gameUI.FadeOut(0f, 2f));

        // One more - with the full float. Can't actually show off the UI
        Camera.main.transform.position = new Vector3(0f,0.8f,-1.25f);
        yield return new WaitForSeconds(0.25f);
        yield return StartCoroutine(gameUI.FadeIn(0f, 2f));
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(gameUI.FadeOut(0f, 2f));

        // Reset the camera and put the float back down
        carnevaleFloat.ShowFailedLoop2();
        // After the close-ups the camera returns to the gameplay pose and the scene fades in
        // before this coroutine ends.
        ResetCameraPose();
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(gameUI.FadeIn(0f, 2f));
        yield return new WaitForSeconds(1f);
    }

    protected override IEnumerator OpeningSequence()
    {
        gameUI.ResetUI();
        gameUI.ConfigureForOpeningSequence();
        endSceneGO.SetActive(false);
        gamePlayGO.SetActive(false);
        introSceneGO.SetActive(true);
        SetLightsForIntroScene();

        float t = 0f;
        // Passing true includes inactive children, so animations under disabled objects are
        // started too.
        Animation[] anims = introSceneGO.GetComponentsInChildren<Animation>(true);
        foreach(Animation anim in anims)
        {
            anim.Play();
        }

        yield return StartCoroutine(gameUI.FadeIn(0f, 1f));

        // For 9 s of frame time the camera is re-matched every frame to the animated track object
        // at a 30 degree field of view; at 60 fps that is about 540 updates.
        while(t < 9f)
        {
            MatchCameraToGameObject(introSceneCameraTrackGO, 30f);
            t += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(1f);

        yield return StartCoroutine(gameUI.FadeOut(0f, 1f));

        // The scene is swapped while the screen is black, and float, vehicle, camera and lights
        // are reset before fading back in for the UI intro.
        gamePlayGO.SetActive(true);
        introSceneGO.SetActive(false);

        HideFinishLine();

        gamePlayGO.SetActive(true);
        carnevaleFloat.ShowFloat(true);
        carnevaleFloat.ShowFailedFloat(false);

        vehicle.ForceVehiclePosition(0);
        vehicle.EnterTutorialMode();
        ResetCameraPose();
        SetLightsForGameplay();

        yield return new WaitForSeconds(0.5f);
        yield return StartCoroutine(gameUI.FadeIn(0f, 1f));

        yield return StartCoroutine(gameUI.ShowIntro());
    }

    protected override IEnumerator EndOfGameSequenceAfterUI()
    {
        // Start the winner music
        CarnevaleGameSounds snds = (CarnevaleGameSounds)this.sounds;
        snds.Music_Off();
        snds.musicSource.clip = snds.winMusic;
        snds.musicSource.Play();
        snds.Music_On();

        SetLightsForEndScene();
        endSceneGO.SetActive(true);
        gamePlayGO.SetActive(false);
        // The button is hidden during the 12 s flythrough and shown only after it ends.
        restartGameButton.gameObject.SetActive(false);

        float t = 0f;
        float playBounceTime = 5.6f;
        bool playedBounce = false;
        float playFireworksTime = 8.0f;
        bool playedFireworks = false;
        // Each bool lets its sound play once: the first frame at or past 5.6 s plays the bounce
        // sound, the first at or past 8 s plays the fireworks, and the loop ends at 12 s.
        while(t < 12f)
        {
            MatchCameraToGameObject(endSceneCameraTrackGO, 50f);
            t += Time.deltaTime;

            if(!playedBounce && t >= playBounceTime)
            {
                PlaySound("GinaBouncing");
                playedBounce = true;
            }

            if(!playedFireworks && t >= playFireworksTime)
            {
                PlaySound("Fireworks");
                playedFireworks = true;
            }

            yield return new WaitForEndOfFrame();
        }

        restartGameButton.gameObject.SetActive(true);
        waitingToRestartGame = true;
        while(waitingToRestartGame)
        {
            yield return new WaitForEndOfFrame();
        }

        endSceneGO.SetActive(false);
        // Restores the gameplay camera pose that the flythrough replaced.
        ResetCameraPose();
        yield break;
    }

    public void ShowFinishLine(float distance)
    {
        // From here on GameUpdate moves the line toward the camera each frame.
        finishLineActive = true;

        // Show it at the end of the cargo holder
        Vector3 p = finishLineGO.transform.localPosition;
        // Only z changes, so x and y from the scene are kept; distance is in the parent's local
        // space.
        finishLineGO.transform.localPosition = new Vector3(p.x, p.y, distance);
        finishLineGO.SetActive(true);
    }

    public void HideFinishLine()
    {
        finishLineActive = false;
        finishLineGO.SetActive(false);
    }

    public GameObject SpawnLantern(GameObject holder)
    {
        // Default placement is 100 local units ahead.
        return SpawnLantern(holder, 100f);
    }

    public GameObject SpawnLantern(GameObject holder, float distance)
    {
        // x is random in [-1.75, 1.75] and y is 0.
        return SpawnLantern(holder, new Vector3(Random.Range(-spawnRange,spawnRange),0f,distance));
    }

    public GameObject SpawnLantern(GameObject holder, Vector3 position)
    {
        // The counter rises before naming, so the first lantern is named "Lantern 1".
        LanternsSpawned++;
        GameObject go = (GameObject)Instantiate(lanternPrefab);
        go.name = "Lantern " + LanternsSpawned;
        // Parenting comes first so that localPosition and localScale are taken relative to holder.
        go.transform.parent = holder.transform;
        go.transform.localPosition = position;
        go.transform.localScale = lanternScale;
        LinkEntities(go);
        return go;
    }

    public GameObject SpawnOtherFloat(GameObject holder)
    {
        return SpawnOtherFloat(holder, 100f);
    }

    public GameObject SpawnOtherFloat(GameObject holder, float distance)
    {
        return SpawnOtherFloat(holder, new Vector3(Random.Range(-spawnRange,spawnRange),0f,distance));
    }

    public GameObject SpawnOtherFloat(GameObject holder, Vector3 position)
    {
        // Same steps as SpawnLantern, with the other-float prefab, counter and scale.
        OtherFloatsSpawned++;
        GameObject go = (GameObject)Instantiate(otherFloatPrefab);
        go.name = "Other Float " + OtherFloatsSpawned;
        go.transform.parent = holder.transform;
        go.transform.localPosition = position;
        go.transform.localScale = otherFloatScale;
        LinkEntities(go);
        return go;
    }

    public GameObject SpawnFlagGate(GameObject holder)
    {
        return SpawnFlagGate(holder, 100f);
    }

    public GameObject SpawnFlagGate(GameObject holder, float distance)
    {
        // Gates use the narrower x range of ±1.2.
        return SpawnFlagGate(holder, new Vector3(Random.Range(-flagGateSpawnRange,flagGateSpawnRange),0f,distance));
    }

    public GameObject SpawnFlagGate(GameObject holder, Vector3 position)
    {
        FlagGatesSpawned++;
        GameObject go = (GameObject)Instantiate(flagGatePrefab);
        go.name = "Flag Gate " + FlagGatesSpawned;
        go.transform.parent = holder.transform;
        go.transform.localPosition = position;
        go.transform.localScale = flagGateScale;
        LinkEntities(go);
        return go;
    }

}
