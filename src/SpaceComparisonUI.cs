/*
 * Wires the space-comparison buttons to the SpaceComparisonScene found at start and keeps the UI
 * in step with the scene's current part. Clicks switch parts, step through comparisons or restart
 * the quiz. RefreshForCurrentPart sets which groups and buttons show, and Update reveals the
 * intro's navigation buttons once the rocket has launched. The step arrows are enabled only while
 * scene.step is above 1 or below 8, and both lock while a move runs. LinkUI hands this object to
 * the scene so the scene can call the public refresh and quiz methods.
 */
using System.Collections;
using UnityEngine;

public class SpaceComparisonUI : MonoBehaviour {

    private SpaceComparisonScene scene = null;

    public GameObject goToIntroPartButton;
    public GameObject goToComparisonPartButton;
    public GameObject goToQuizPartButton;

    public GameObject moveComparisonRightButton;
    public GameObject moveComparisonLeftButton;

    public GameObject comparisonPartUIGroup;
    public GameObject quizPartUIGroup;

    public GameObject quizModeReturnButton;
    public GameObject quizModeInstructionsPanel;
    public GameObject quizModeWonPanel;
    public GameObject quizModePlayAgainButton;

    public UILabel winningStreakLabel;

	// Use this for initialization
	void Start () {
        // Assumes a SpaceComparisonScene exists in the scene, since every handler below uses it.
        scene = FindObjectOfType<SpaceComparisonScene>();
        scene.LinkUI(this);
        UIEventListener.Get(moveComparisonRightButton).onClick += MoveRightButtonClicked;
        UIEventListener.Get(moveComparisonLeftButton).onClick += MoveLeftButtonClicked;
        // At step 1 the left arrow is disabled and the right one enabled; at step 8 it is the
        // reverse.
        SetButtonEnabled(moveComparisonLeftButton, scene.step > 1);
        SetButtonEnabled(moveComparisonRightButton, scene.step < 8);
        UIEventListener.Get(goToIntroPartButton).onClick += GoToIntroPartButtonClicked;
        UIEventListener.Get(goToComparisonPartButton).onClick += GoToComparisonPartButtonClicked;
        UIEventListener.Get(goToQuizPartButton).onClick += GoToQuizPartButtonClicked;
        UIEventListener.Get(quizModeReturnButton).onClick += QuizReturnButtonClicked;
        UIEventListener.Get(quizModePlayAgainButton).onClick += QuizPlayAgainButtonClicked;
    }

    void GoToIntroPartButtonClicked(GameObject sender) {
        scene.GoToPart(SpaceComparisonScene.ScenePart.Intro);
    }

    void GoToComparisonPartButtonClicked(GameObject sender) {
        scene.GoToPart(SpaceComparisonScene.ScenePart.Comparison);
    }

    void GoToQuizPartButtonClicked(GameObject sender) {
        scene.GoToPart(SpaceComparisonScene.ScenePart.Quiz);
        // Drag holders are filled after the switch to the quiz part.
        scene.quiz.PopulateDragHolders();
    }

    void MoveRightButtonClicked(GameObject sender) {
        StartCoroutine(Move(1));
    }

    void MoveLeftButtonClicked(GameObject sender) {
        StartCoroutine(Move(-1));
    }

    void QuizReturnButtonClicked(GameObject sender) {
        scene.GoToPart(SpaceComparisonScene.ScenePart.Comparison);
    }

    void QuizPlayAgainButtonClicked(GameObject sender) {
        NGUITools.SetActive(quizModeWonPanel, false);
        scene.quiz.StartQuiz(false);
    }

    /// <summary>
    /// Turning off the collider stops clicks. The color tween only shows the state, white when
    /// enabled and gray when disabled, over 0.15 s.
    /// </summary>
    void SetButtonEnabled(GameObject button, bool e) {
        button.GetComponent<Collider>().enabled = e;
        TweenColor.Begin(button, 0.15f, e ? Color.white : Color.gray);
    }

    /// <summary>
    /// Both arrows stay disabled until scene.DoMove finishes, so a second click cannot start an
    /// overlapping move. Afterwards each arrow is re-enabled by the step bounds.
    /// </summary>
    IEnumerator Move(int dir) {
        SetButtonEnabled(moveComparisonLeftButton, false);
        SetButtonEnabled(moveComparisonRightButton, false);
        yield return StartCoroutine(scene.DoMove(dir));
        SetButtonEnabled(moveComparisonLeftButton, scene.step > 1);
        SetButtonEnabled(moveComparisonRightButton, scene.step < 8);
    }

    public void RefreshForCurrentPart() {

        NGUITools.SetActive(quizModeWonPanel, false);

        // The Intro case leaves the comparison and quiz buttons alone, because Update shows them
        // once the rocket has launched.
        switch (scene.CurrentScenePart) {
            case SpaceComparisonScene.ScenePart.Intro:
                NGUITools.SetActive(goToIntroPartButton, false);
                NGUITools.SetActive(comparisonPartUIGroup, false);
                NGUITools.SetActive(quizPartUIGroup, false);
                break;
            case SpaceComparisonScene.ScenePart.Comparison:
                NGUITools.SetActive(goToIntroPartButton, true);
                NGUITools.SetActive(goToComparisonPartButton, false);
                NGUITools.SetActive(goToQuizPartButton, true);

                NGUITools.SetActive(comparisonPartUIGroup, true);
                NGUITools.SetActive(quizPartUIGroup, false);

                SetButtonEnabled(moveComparisonLeftButton, scene.step > 1);
                SetButtonEnabled(moveComparisonRightButton, scene.step < 8);

                break;
            case SpaceComparisonScene.ScenePart.Quiz:
                NGUITools.SetActive(goToIntroPartButton, false);
                NGUITools.SetActive(goToComparisonPartButton, false);
                NGUITools.SetActive(goToQuizPartButton, false);
                NGUITools.SetActive(comparisonPartUIGroup, false);
                NGUITools.SetActive(quizPartUIGroup, true);
                break;
        }
    }

    public void ShowQuizInstructions() {
        // The panel becomes fully visible at once, then fades to 0 over one second after a
        // four-second delay.
        quizModeInstructionsPanel.GetComponent<UIPanel>().alpha = 1;
        var tween = TweenAlpha.Begin(quizModeInstructionsPanel, 1, 0);
        tween.delay = 4;
    }

    public void ShowQuizWon() {
        int streak = scene.quiz.RoundsCorrectInARow;
        // A streak of 0 or 1 shows "Have another go!"; a streak of 3, for example, shows "3 in a
        // row!".
        if (streak < 2) {
            winningStreakLabel.text = "Have another go!";
        } else {
            winningStreakLabel.text = streak + " in a row!";
        }
        NGUITools.SetActive(quizModeWonPanel, true);
    }

    void Update() {
        switch (scene.CurrentScenePart) {
            case SpaceComparisonScene.ScenePart.Intro:
                NGUITools.SetActive(goToComparisonPartButton, scene.rocket.Launched);
                NGUITools.SetActive(goToQuizPartButton, scene.rocket.Launched);
                break;
            case SpaceComparisonScene.ScenePart.Comparison:
                break;
            case SpaceComparisonScene.ScenePart.Quiz:
                break;
        }
    }

    /// <summary>
    /// Turns the three part buttons, the won panel and the return button about the screen's z axis
    /// to buttonAngle over 0.25 s.
    /// </summary>
    void OnDeviceOrientationChange(float buttonAngle) {
        TweenRotationNearest.Begin(goToIntroPartButton, 0.25f, Quaternion.AngleAxis(buttonAngle, new Vector3(0, 0, 1)));
        TweenRotationNearest.Begin(goToComparisonPartButton, 0.25f, Quaternion.AngleAxis(buttonAngle, new Vector3(0, 0, 1)));
        TweenRotationNearest.Begin(goToQuizPartButton, 0.25f, Quaternion.AngleAxis(buttonAngle, new Vector3(0, 0, 1)));
        TweenRotationNearest.Begin(quizModeWonPanel, 0.25f, Quaternion.AngleAxis(buttonAngle, new Vector3(0, 0, 1)));
        TweenRotationNearest.Begin(quizModeReturnButton, 0.25f, Quaternion.AngleAxis(buttonAngle, new Vector3(0, 0, 1)));
    }
}
