/*
 * Drives the travel-map UI. Start wires the go, quiz and close-intro buttons, then either shows
 * the intro after a delay or shows the main part at once. Closing the intro slides it away, shows
 * the main part and starts a timed "select a destination" guide. Each frame,
 * RefreshForCurrentState sets labels, the go button's texture and its visibility from the scene's
 * interaction state and selected destination. Scene callbacks for selection, arrival, departure
 * and quiz completion toggle the quiz, its replay button and the guide. Orientation changes tween
 * widget rotation and switch between portrait and landscape label sets.
 */
using UnityEngine;
using System.Collections;

public class ZenveLorSceneUI : MonoBehaviour
{
	public ZenveLorScene scene;
	public UnityEngine.GameObject mainPart;

	public UnityEngine.GameObject introPart;
	public UnityEngine.GameObject closeIntroButtonGO;
	public bool useIntroScreen = true;
	public float secondsBeforeIntroAppears = 2;
	private bool inIntro = false;
	public UnityEngine.GameObject quizButtonGO;
	


	// The button for users to take action e.g. go to select destination, go to take off
	public UnityEngine.GameObject buttonGO;
	public UnityEngine.Texture2D planeLandButtonTexture;
	public UnityEngine.Texture2D planeTakeOffButtonTexture;

	// This part of the UI portrays the status to users e.g. "Welcome to Bora Bora"
	// It rotates around the iPad depending on device orientation
	public UnityEngine.GameObject portraitLabelsGO;
	public UILabel welcomeToLabelP;
	public UILabel welcomeToLabelL;
	public UnityEngine.GameObject landscapeLabelsGO;
	public UILabel destinationLabelP;
	public UILabel destinationLabelL;
	public UILabel selectADestinationLabel;

	public string welcomeToText = "Welcome to";
	public string letsGoToText = "Let's go to";
	public string nowArrivingAtText = "Now arriving at";
	public string nowDepartingText = "Now departing";
	public float guideTextDuration = 5f;
	/// <summary>
	/// Seconds left to show the guide label, counted down in Update. It starts at 0, so the label
	/// is hidden on the first frame unless the intro or a departure resets it.
	/// </summary>
	private float timeToShowGuide = 0;

	public ZenveLorQuiz quiz;

	public UnityEngine.AudioClip destinationSelectedClip;

	private void Start() {
		// Watch for the go button press
		UIEventListener.Get (buttonGO).onClick += GoToDestination;
		UIEventListener.Get (closeIntroButtonGO).onClick += OnCloseIntroButtonPressed;
		UIEventListener.Get (quizButtonGO).onClick += RestartQuiz;
		ShowQuizButton (false);
		if (useIntroScreen) {
			StartCoroutine (StartIntro ());
		} else {
			NGUITools.SetActive(mainPart, true);
			NGUITools.SetActive(introPart, false);
		}
	}

	private IEnumerator StartIntro() {
		inIntro = true;
		// The intro starts transparent at 110% scale, so the tweens fade it in and shrink it to
		// full size over 0.25 s once it appears.
		introPart.GetComponent<UIPanel> ().alpha = 0f;
		introPart.transform.localScale = new Vector3 (1.1f, 1.1f, 1f);
		NGUITools.SetActive (mainPart, false);
		NGUITools.SetActive (introPart, false);
		yield return new WaitForSeconds (secondsBeforeIntroAppears);
		NGUITools.SetActive (introPart, true);
		TweenAlpha.Begin (introPart.gameObject, 0.25f, 1f);
		TweenScale.Begin (introPart.gameObject, 0.25f, Vector3.one);
	}

	private void OnCloseIntroButtonPressed(UnityEngine.GameObject sender) {
		StartCoroutine (CloseIntro ());
	}

	private IEnumerator CloseIntro() {
		inIntro = false;
		// Slides the intro 1500 units left while tilting it 45 degrees, both after a 0.2 s delay.
		TweenPosition tP = TweenPosition.Begin(introPart, 0.5f, new Vector3 (-1500f, 0, 0));
		tP.delay = 0.2f;
		TweenRotation tR = TweenRotation.Begin(introPart, 0.5f, Quaternion.Euler(0f, 0f, 45f));
		tR.delay = 0.2f;
		yield return new WaitForSeconds(0.5f);
		NGUITools.SetActive (mainPart, true);
		NGUITools.SetActive (introPart, false);
		NGUITools.SetActive (selectADestinationLabel.gameObject, true);
		// Restarts the guide countdown; Update hides the label again once it drops below zero.
		timeToShowGuide = guideTextDuration;
	}

	private void RestartQuiz(UnityEngine.GameObject sender) {
		// Does nothing unless every link to the destination's name is present.
		if (quiz != null && scene != null && scene.map != null && scene.map.SelectedDestination != null && scene.map.SelectedDestination.location != null) {
			quiz.StartQuizForDestination (scene.map.SelectedDestination.location.DestinationName);
		}
	}

	// Move the map then start the welcome to animation
	private void GoToDestination(UnityEngine.GameObject sender) {
		scene.HandleUserGoAction();
	}

	public void OnDestinationSelected() {
		if (scene.map.SelectedDestination != null) {
			NGUITools.PlaySound(destinationSelectedClip);
			NGUITools.SetActive (selectADestinationLabel.gameObject, false);
		}
	}

	// When we arrive at a destination, it is time to take the quiz, or replay it if done already
	public void OnArrivalComplete() {
		if (scene.map.SelectedDestination == null) return;

		// A quiz already finished for this destination only brings back the replay button and
		// pictures; otherwise the quiz starts at once.
		if (scene.map.SelectedDestination.quizDoneThisActivation) {
			ShowQuizButton (true);
			scene.map.showDestinationPics = true;
		} else {
			quiz.StartQuizForDestination (scene.map.SelectedDestination.location.DestinationName);
		}
	}

	public void OnDepartureComplete() {
		NGUITools.SetActive (selectADestinationLabel.gameObject, true);
		timeToShowGuide = guideTextDuration;
	}

	public void QuizRoundComplete() {
		if (scene.map.SelectedDestination != null) {
			// Marking it done makes the next arrival here offer a replay instead of starting the
			// quiz again.
			scene.map.SelectedDestination.quizDoneThisActivation = true;
			scene.map.showDestinationPics = true;
		}
		ShowQuizButton (true);
	}

	public void ShowQuizButton(bool s) {
		NGUITools.SetActive (quizButtonGO, s);
	}
	
	private void SetWelcomeLabelText(string s) {
		// Portrait and landscape labels always hold the same text, so an orientation change only
		// swaps which set is visible.
		welcomeToLabelP.text = welcomeToLabelL.text = s;
	}
	
	private void SetDestinationLabelText(string s) {
		destinationLabelP.text = destinationLabelL.text = s;
	}
	
	/// <summary>
	/// Polled every frame from Update, so the UI follows the scene state without events; states not
	/// listed leave it unchanged.
	/// </summary>
	private void RefreshForCurrentState() {
		if (scene == null) return;
		
		switch (scene.CurrentState) {
		case ZenveLorScene.InteractionState.UserSelectingDestination:
			if (scene.map.SelectedDestination == null) {
				SetWelcomeLabelText(string.Empty);
				SetDestinationLabelText(string.Empty);
				// With nothing selected there is nowhere to go, so the go button is hidden.
				NGUITools.SetActive(buttonGO.gameObject, false);
			} else {
				SetWelcomeLabelText(letsGoToText);
				SetDestinationLabelText(scene.map.SelectedDestination.location.DestinationName);
				
				UITexture tex = buttonGO.GetComponent<UITexture>();
				tex.mainTexture = planeLandButtonTexture;
				NGUITools.SetActive(buttonGO.gameObject, true);
			}
			quiz.SetQuizVisible(false);
			break;
		case ZenveLorScene.InteractionState.TransitioningToDestination:
			SetWelcomeLabelText(nowArrivingAtText);
			NGUITools.SetActive(buttonGO.gameObject, false);
			NGUITools.SetActive (quizButtonGO, false);
			break;
		case ZenveLorScene.InteractionState.TransitioningFromDestination:
			SetWelcomeLabelText(nowDepartingText);
			quiz.SetQuizVisible(false);
			NGUITools.SetActive(buttonGO.gameObject, false);
			NGUITools.SetActive (quizButtonGO, false);
			break;
		case ZenveLorScene.InteractionState.AtDestination:
			UITexture takeOffTex = buttonGO.GetComponent<UITexture>();
			takeOffTex.mainTexture = planeTakeOffButtonTexture;
			SetWelcomeLabelText(welcomeToText);
			NGUITools.SetActive(buttonGO.gameObject, true);
			break;
		}
	}
	
	
	private void Update() {
		RefreshForCurrentState();
		// Because the label is deactivated every frame once the timer is negative, anything that
		// shows it must also reset timeToShowGuide.
		timeToShowGuide -= Time.deltaTime;
		if (timeToShowGuide < 0f) {
			NGUITools.SetActive (selectADestinationLabel.gameObject, false);
		}
		//Show the "select a destination" message only for first X seconds after intro closed, and when we arrive nowhere

	}
	
	public void OnDeviceOrientationChange(float angle) {
		// here angle - is angle, we want to rotate root gameobject in order to keep ui visible for user
		TweenRotationNearest.Begin(introPart, 0.25f, Quaternion.Euler(0f, 0f, angle));
		TweenRotationNearest.Begin(quiz.gameObject, 0.25f, Quaternion.Euler(0f, 0f, angle));
		TweenRotationNearest.Begin(buttonGO, 0.25f, Quaternion.Euler(0f, 0f, angle));
		TweenRotationNearest.Begin(quizButtonGO, 0.25f, Quaternion.Euler(0f, 0f, angle));
		TweenRotationNearest.Begin(selectADestinationLabel.gameObject, 0.25f, Quaternion.Euler(0f, 0f, angle));
		
		bool portraitMode = true;
		// The angle is rounded to a quarter turn, for example 180 gives 2 (portrait) and 90 or 270
		// give landscape. Values such as 360 or negative angles match no case, leaving
		// portraitMode true and neither label group rotated.
		switch(Mathf.RoundToInt(angle/90f)) {
		case 0:
			portraitMode = true;
			portraitLabelsGO.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
			break;
			
		case 1:
			portraitMode = false;
			landscapeLabelsGO.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
			break;
			
		case 2:
			portraitMode = true;
			portraitLabelsGO.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
			break;
			
		case 3:
			portraitMode = false;
			landscapeLabelsGO.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
			break;
		}
		// Only the label set for the current orientation stays visible.
		NGUITools.SetActive(destinationLabelP.gameObject, portraitMode);
		NGUITools.SetActive(welcomeToLabelP.gameObject, portraitMode);
		NGUITools.SetActive(destinationLabelL.gameObject, !portraitMode);
		NGUITools.SetActive(welcomeToLabelL.gameObject, !portraitMode);
	}
}
