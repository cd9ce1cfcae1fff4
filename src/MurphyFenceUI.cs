/*
 * Wires the game's NGUI buttons to the fence game scene and keeps the HUD in step with the game
 * state. Start registers the handlers, then polls each frame until a MurphyFenceGameScene exists
 * and hands it this UI; until then Update only logs. OnGameStateChanged shows and hides widget
 * groups for each state. On Won or Lost it resets a counter, which Update then raises by one per
 * frame until it equals TokensCollected, so the scoreboard counts up.
 */
using UnityEngine;
using System.Collections;

public class MurphyFenceUI : MonoBehaviour {

	private MurphyFenceGameScene gameScene;

	public GameObject changeSceneButtonGO;
	public Texture2D characterSceneIcon;
	public Texture2D gameSceneIcon;

	public GameObject gameModeGroupGO;

	public GameObject instructionsGroupGO;

	public GameObject playButtonGO;

	public GameObject winGroupGO;
	public GameObject loseGroupGO;

	public GameObject retryButtonGO;
	public GameObject jumpButtonGO;

	public GameObject pointsGO;
	public UILabel pointsLabel;

	public GameObject livesGO;

	public GameObject closeButtonGO;

	public GameObject scoreboardGO;
	public UILabel scoreboardScoreLabel;

	private int tempScore;

	/// <summary>
	/// Returning IEnumerator makes Unity run Start as a coroutine, which lets it wait across frames
	/// for the game scene.
	/// </summary>
	private IEnumerator Start () {
		UIEventListener.Get(changeSceneButtonGO).onClick += OnChangeSceneButtonClick;
		UIEventListener.Get(playButtonGO).onClick += OnPlayButtonClick;
		UIEventListener.Get(retryButtonGO).onClick += OnRetryButtonClick;
		UIEventListener.Get(jumpButtonGO).onPress += OnJumpButtonPress;
		UIEventListener.Get(closeButtonGO).onClick += OnCloseButtonClick;

		NGUITools.SetActive(gameModeGroupGO, true);

		// Retries once per frame because the game scene may be created after this UI starts.
		while (gameScene == null) {
			gameScene = FindObjectOfType<MurphyFenceGameScene>(); 
			yield return new WaitForEndOfFrame();
		}

		Logger.Log(this, "Got instance of MurphyFenceGameScene");

		gameScene.FenceUI = this;
	}

	void Update () {

		if (gameScene == null) {
			Logger.Log(this, "No game scene");
			return;
		}

		if (gameScene != null) {

			if (gameScene.CurrentState == MurphyFenceGameScene.FenceGameState.Playing) {
				pointsLabel.text = gameScene.TokensCollected.ToString();

				// Child i stays visible while i < LivesLeft; with 3 children and 2 lives left,
				// children 0 and 1 show and child 2 hides.
				for (int i = 0; i < livesGO.transform.childCount; i++) {

					NGUITools.SetActive(livesGO.transform.GetChild(i).gameObject, i < gameScene.LivesLeft);

				} // end for i
			} // end if playing

			if (gameScene.CurrentState == MurphyFenceGameScene.FenceGameState.Won || gameScene.CurrentState == MurphyFenceGameScene.FenceGameState.Lost) {
				// Adds one per frame, so 5 collected tokens take five frames to reach the final
				// score.
				if (tempScore < gameScene.TokensCollected) {
					tempScore++;
				}

				scoreboardScoreLabel.text = tempScore.ToString();
			} // end if game  won or lost

		} // end if gameScene

	} // end Update 

	private void OnChangeSceneButtonClick (GameObject sender) {
	}

	private void OnCloseButtonClick (GameObject sender) {
		// The analytics event is recorded before the page is unlocked.
		gameScene.RecordGameAnalyticsEvent("GameExit", string.Empty, 0);
		ColARManager.Instance.UnlockFromPage();
	}

	private void OnPlayButtonClick (GameObject sender) {
		gameScene.CloseInstructionsAndStartGame();
	}

	private void OnRetryButtonClick (GameObject sender) {
		gameScene.RestartGame();
	}

	/// <summary>
	/// onPress fires on both press and release; only the press (state true) jumps.
	/// </summary>
	private void OnJumpButtonPress (GameObject sender, bool state) {
		if (state == true) {
			gameScene.Jump();
		}
	}

	private void OnTurnButtonPress(GameObject sender, bool state) {
		// As with jumping, only the press half triggers a turn.
		if (state == true) {
			gameScene.Turn();
		}
	}

	/// <summary>
	/// Sets every HUD group's visibility for the scene's current state.
	/// </summary>
	public void OnGameStateChanged () {
		Logger.Log(this, "Game state changed to: " + gameScene.CurrentState);

		switch (gameScene.CurrentState) {
			case MurphyFenceGameScene.FenceGameState.Instructions:

				NGUITools.SetActive(instructionsGroupGO, true);
				NGUITools.SetActive(winGroupGO, false);
				NGUITools.SetActive(loseGroupGO, false);

				NGUITools.SetActive(pointsGO, false);
				NGUITools.SetActive(livesGO, false);

				NGUITools.SetActive(retryButtonGO, false);
				NGUITools.SetActive(jumpButtonGO, false);

				NGUITools.SetActive(scoreboardGO, false);

				break;

			case MurphyFenceGameScene.FenceGameState.Playing:

				NGUITools.SetActive(instructionsGroupGO, false);
				NGUITools.SetActive(winGroupGO, false);
				NGUITools.SetActive(loseGroupGO, false);

				NGUITools.SetActive(pointsGO, true);
				NGUITools.SetActive(livesGO, true);

				NGUITools.SetActive(retryButtonGO, false);
				NGUITools.SetActive(jumpButtonGO, true);

				NGUITools.SetActive(scoreboardGO, false);

				break;

			case MurphyFenceGameScene.FenceGameState.Won:

				NGUITools.SetActive(instructionsGroupGO, false);
				NGUITools.SetActive(winGroupGO, true);
				NGUITools.SetActive(loseGroupGO, false);

				NGUITools.SetActive(pointsGO, false);
				NGUITools.SetActive(livesGO, false);

				NGUITools.SetActive(retryButtonGO, true);
				NGUITools.SetActive(jumpButtonGO, false);

				NGUITools.SetActive(scoreboardGO, true);

				// score board transition
				tempScore = 0;
				// Starts the count-up from zero so Update can animate it toward TokensCollected.
				scoreboardScoreLabel.text = tempScore.ToString();

				break;

			case MurphyFenceGameScene.FenceGameState.Lost:

				NGUITools.SetActive(instructionsGroupGO, false);
				NGUITools.SetActive(winGroupGO, false);
				NGUITools.SetActive(loseGroupGO, true);

				NGUITools.SetActive(pointsGO, false);

				NGUITools.SetActive(retryButtonGO, true);
				NGUITools.SetActive(jumpButtonGO, false);

				NGUITools.SetActive(scoreboardGO, true);

				// score board transition
				tempScore = 0;
				scoreboardScoreLabel.text = tempScore.ToString();

				break;
		} // end switch

	} // end OnGameStateChanged

} // end class MurphyFenceUI
