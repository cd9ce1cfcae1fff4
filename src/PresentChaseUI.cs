/*
 * Shows and hides the timer and the score screen for the present game. ShowScore counts the label
 * up from 0 to the score, one step every 0.05 seconds, and shows the replay button one second
 * later. For example, a score of 10 takes 11 steps, about 0.55 seconds, before that pause.
 */
using System.Collections;
using UnityEngine;

public class PresentChaseUI : MonoBehaviour
{
	public GameObject ToggleTextureButtonGO;

	public UITexture timerForeground;

	public GameObject timerBackgroundGO;

	public UILabel scoreText;

	public GameObject scoreScreenGO;

	public GameObject replayButtonGO;

	public void SetTimerProgress(float progress)
	{
		// The fill amount is expected in the range 0 to 1, which matches the eighth steps the game
		// sends.
		timerForeground.fillAmount = progress;
	}

	public void ShowTimer(bool show)
	{
		timerBackgroundGO.SetActive(show);
	}

	public void HideScore()
	{
		scoreScreenGO.SetActive(false);
	}

	public void ShowScore(int score)
	{
		StartCoroutine(ShowScoreEffect(score));
	}

	private IEnumerator ShowScoreEffect(int score)
	{
		replayButtonGO.SetActive(value: false);
		scoreScreenGO.SetActive(value: true);
		for (int i = 0; i <= score; i++)
		{
			scoreText.text = i.ToString();
			yield return new WaitForSeconds(0.05f);
		}
		yield return new WaitForSeconds(1f);
		replayButtonGO.SetActive(value: true);
	}
}
