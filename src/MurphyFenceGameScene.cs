/*
 * Runs the fence game: it waits for a MurphyFenceUI to be assigned, tints the configured materials
 * with the page's extracted texture, then loops rounds in GameSequence. Each round reloads the
 * level, shows instructions on the first round only, and steps fence.ProgressFence once per frame
 * while the state is Playing. A round ends as Lost when lives reach zero, or as Won when Win is
 * called. The coroutine then waits for the state to leave Won or Lost, which RestartGame does, and
 * starts the next round. Every state assignment is passed to the UI, and Update keeps the camera
 * following the runner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The MurphyFence game scene.
/// </summary>
public class MurphyFenceGameScene : MonoBehaviour
{
	public enum PageMode
	{
		Portrait,
        Landscape
	}

    /// <summary>
    /// The state of the MurphyFence game
    /// </summary>
    public enum FenceGameState
    {
        Instructions,
        Playing,
        Won,
        Lost
    }

    public PageMode pageMode = PageMode.Portrait;

    public MurphyFenceMurphy murphy;
    public MurphyFenceLevel level;
    public MurphyFence fence;
    public AudioClip winAudioClip;
    public AudioClip loseAudioClip;

    /// <summary>
    /// The returned code is the key ApplyColoring looks up in ColARManager; an unlisted mode yields
    /// an empty string.
    /// </summary>
    public string PageCode
    {
        get
        {
            switch(pageMode)
            {
                case PageMode.Portrait:
                    return "sysatro_murphyfence";
                case PageMode.Landscape:
                    return "sysatro_murphyfence_landscape";
                default:
                    return string.Empty;
            }
        }
    }

	/// <summary>
	/// Sent to the materials' _TextureSelection property: 0 for portrait, 1 for landscape.
	/// </summary>
	private float TextureWeight
    {
        get
        {
            switch(pageMode)
            {
                case PageMode.Portrait:
                    return 0f;
                case PageMode.Landscape:
                    return 1f;
                default:
                    return 0f;
            }
        }
    }

	public MurphyFenceUI FenceUI { get; set; }

    /// <summary>
    /// Defaults to Instructions, the first enum value, so the camera uses the pre-game offset until
    /// RestartGame runs.
    /// </summary>
    private FenceGameState currentState;

    /// <summary>
    /// The current state of the game.
    /// </summary>
    public FenceGameState CurrentState
    {
        get
        {
            return currentState;
        }
        private set
        {
            currentState = value;

            // alert UI
            if (FenceUI != null)
            {
                // The UI hears every assignment, including one that repeats the current state.
                FenceUI.OnGameStateChanged();
            }
        }
    }

    /// <summary>
    /// How many tokens the player has collected overall.
    /// </summary>
    public int TokensCollected { get; private set; }

    /// <summary>
    /// How many lives the player has left.
    /// </summary>
    public int LivesLeft { get; private set; }
    
    /// <summary>
    /// Camera offsets added to the runner's position: this one while Playing, the next one in every
    /// other state.
    /// </summary>
    Vector3 cameraOffsetFromMurphy = new Vector3(-3.15f, 1.0f, 0.06f);
    Vector3 cameraOffsetBeforeGameStart = new Vector3(-3f, 1f, -2f);
    
    private float currentGameStartTime;

    private const int StartingLivesCount = 3;

    public Material[] materialsToApplyColoring;

    /// <summary>
    /// Start this instance.
    /// </summary>
    IEnumerator Start()
    {
        Logger.Log(this, "Waiting for MurphyFenceUI to connect");
        // Blocks until something assigns FenceUI, so neither coloring nor the game starts before
        // that.
        yield return new WaitWhile(() => FenceUI == null);
        Logger.Log(this, "Got reference to MurphyFenceUI");
        
        ApplyColoring();

        // start game
        StartCoroutine(GameSequence());
    }

	// Applies extracted AR textures as appropriate
	void ApplyColoring()
	{
		Texture2D extractedTexture = null;

		// get extracted AR image
		if (ColARManager.Instance != null)
		{
			// When the manager or page is missing, extractedTexture stays null and every listed
			// material receives a null main texture.
			ColARPage page = ColARManager.Instance.FindPageByCode(PageCode) as ColARPage;

			if (page != null)
			{
				extractedTexture = page.ExtractedTexture;
			}
		}

		// update textures
        for (int mi = 0; mi < materialsToApplyColoring.Length; ++mi)
        {
            // These are shared material objects, so every renderer using them shows the change.
            materialsToApplyColoring[mi].mainTexture = extractedTexture;
            materialsToApplyColoring[mi].SetFloat("_TextureSelection", TextureWeight);
            Logger.Log(this, "Applied texture to material: " + materialsToApplyColoring[mi].name);
        }
	}

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        Vector3 cameraTargetPos = Camera.main.transform.position;

        switch (CurrentState)
        {
            case FenceGameState.Instructions:
            case FenceGameState.Won:
            case FenceGameState.Lost:
                cameraTargetPos = murphy.transform.position + cameraOffsetBeforeGameStart;
                break;
            case FenceGameState.Playing:
                cameraTargetPos = murphy.transform.position + cameraOffsetFromMurphy;
                break;
            default:
                break;
        }

        // MoveTowards moves at most one unit per second, so a state change glides the camera
        // between the two offsets instead of jumping. LookAt then keeps it aimed at the runner.
        Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position, cameraTargetPos, Time.deltaTime * 1f);
        Camera.main.transform.LookAt(murphy.transform, Vector3.up);
    }

    public void CloseInstructionsAndStartGame()
    {
        // Only acts while instructions are showing, so a repeated call during play does not reset
        // the round.
        if (CurrentState == FenceGameState.Instructions)
        {
            RestartGame();
        }
    }

    public void RestartGame()
    {
        // Setting Playing here is what releases GameSequence from its wait in Instructions, Won or
        // Lost. Lives go back to 3 and the round timer starts now.
        murphy.DoReset();

        CurrentState = FenceGameState.Playing;
        currentGameStartTime = Time.timeSinceLevelLoad;
        TokensCollected = 0;
        LivesLeft = StartingLivesCount;

        RecordGameAnalyticsEvent("LevelStarted", string.Empty);
    }

    public void CollectToken(MurphyFenceToken token)
    {
        TokensCollected++;
    }

    public void LoseLife()
    {
        // Lives never drop below zero, so CheckGameOver's test stays true once lives run out.
        LivesLeft = Mathf.Max(LivesLeft - 1, 0);
    }

    public float GameTime()
    {
        // Seconds since the last RestartGame: restarted at 12.0 and read at 47.4 gives 35.4.
        return Time.timeSinceLevelLoad - currentGameStartTime;
    }

    public bool CheckGameOver()
    {
        return LivesLeft <= 0;
    }

    /// <summary>
    /// Fence game sequence.
    /// </summary>
    IEnumerator GameSequence()
    {
        RecordGameAnalyticsEvent("GameStarted", string.Empty);

        Logger.Log(this, "Game sequence started");

        // display instructions
        bool firstRun = true;

        while (true)
        {
            // set first level
            if (fence.LoadFenceLevel(level) == false)
            {
                // A load failure ends the coroutine for good, and no later round is attempted.
                Logger.LogError(this, "Could not load level. Ending game.");
                yield break;
            }

            // set murphy to idle
            murphy.DoRun(false);
            murphy.ShowCup(false);
            // The level reload creates a new cup, so Cup is shown on the fence while the runner's
            // cup stays hidden until a win.
            fence.Cup.ShowCup(true);

            if (firstRun == true)
            {
                float instructionsStartTime = Time.timeSinceLevelLoad;
                CurrentState = FenceGameState.Instructions;

                // Waits until the state leaves Instructions, normally through
                // CloseInstructionsAndStartGame.
                yield return new WaitWhile(() => { return CurrentState == FenceGameState.Instructions; });

                firstRun = false;

                float instructionsEndTime = Time.timeSinceLevelLoad;
                // View time is reported in whole seconds, so 7.6 seconds on the instructions
                // records 8.
                long instructionsViewTime = Mathf.RoundToInt(instructionsEndTime - instructionsStartTime);
                RecordGameAnalyticsEvent("Instructions", "Active", instructionsViewTime);
            }

            murphy.DoRun(true);

            // playing game
            while (CurrentState == FenceGameState.Playing)
            {
                // One progress step per frame. Won can only come from Win being called elsewhere
                // during this loop, while Lost is set here once lives are gone.
                fence.ProgressFence();

                if (CheckGameOver() == true)
                {
                    CurrentState = FenceGameState.Lost;
                }

                yield return new WaitForEndOfFrame();
            }

            murphy.DoRun(false);

            int secondsPlayed = Mathf.RoundToInt(GameTime());
            Logger.Log(this, "Level complete. Time: " + secondsPlayed);

            // play win/lose sounds and animations
            if (CurrentState == FenceGameState.Won)
            {
                RecordGameLevelResultAnalyticsEvent("Won", secondsPlayed, TokensCollected);

                fence.Cup.ShowCup(false);
                murphy.ShowCup(true);

                NGUITools.PlaySound(winAudioClip);
                // Stays in the win state until RestartGame sets Playing. The loop then reloads the
                // level, and since firstRun is false it skips instructions and starts running at
                // once.
                yield return new WaitWhile(() => { return CurrentState == FenceGameState.Won; });
                murphy.DoReset();
            }
            else
            {
                RecordGameLevelResultAnalyticsEvent("Lost", secondsPlayed, TokensCollected);

                NGUITools.PlaySound(loseAudioClip);
                murphy.DoFail();
                yield return new WaitWhile(() => CurrentState == FenceGameState.Lost);
                murphy.DoReset();
            }
        }
    }

    /// <summary>
    /// Handles the jump command from the controller.
    /// </summary>
    public void Jump()
    {
        murphy.DoJump();
    }

    /// <summary>
    /// Handles the turn command from the controller.
    /// </summary>
    public void Turn()
    {
        murphy.DoTurn();
    }

    /// <summary>
    /// Cause the game to enter the win state.
    /// </summary>
    public void Win()
    {
        CurrentState = FenceGameState.Won;
    }

    /// <summary>
    /// Does nothing when no AnalyticsManager instance exists; otherwise it sends the event under a
    /// fixed category and logs it.
    /// </summary>
    public void RecordGameAnalyticsEvent(string action, string label, long value = 0)
    {
        // bail if no analytics found
        AnalyticsManager analyticsManager = AnalyticsManager.Instance;

        if (analyticsManager == null)
        {
            return;
        }

        // build category and send
        string eventCategory = "Game - Murphy Fence";
        analyticsManager.RecordGoogleAnalyticsEvent(eventCategory, action, label, value);

        // debug log
        Logger.Log(this, "Game analytics event: " + eventCategory + ", " + action + ", " + label + ", " + value);
    }

    private void RecordGameLevelResultAnalyticsEvent(string result, int seconds, int score)
    {
        // bail if no analytics found
        AnalyticsManager analyticsManager = AnalyticsManager.Instance;

        if (analyticsManager == null)
        {
            return;
        }

        // build category and send
        string eventCategory = "Game - Murphy Fence";
        // The value carries the round's seconds, and custom metric 1 carries the tokens collected.
        analyticsManager.RecordGoogleAnalyticsEvent(
            new EventHitBuilder()
                .SetEventCategory(eventCategory)
                .SetEventAction("LevelComplete")
                .SetEventLabel(result)
                .SetEventValue(seconds)
                .SetCustomMetric(1, score)
            );
    }
}
