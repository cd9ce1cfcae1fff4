using UnityEngine;
using System.Collections;

public class ZenveLorQuizAnswer : MonoBehaviour {

	public UILabel answerLabel;
	public int answerIndex;
	public UITexture backgroundTexture;
	public Color correctLabelColor = Color.green;
	public Color incorrectBackgroundColor = new Color(0.65f, 0.65f, 0.65f, 0.75f);
	/// <summary>
	/// These pauses decide how long the result shows before the next question.
	/// </summary>
	public float pauseOnCorrectAnswer = 2f;
	public float pauseOnIncorrectAnswer = 3f;

	public void Initialize (string text, int id) {
		answerLabel.text = text;
		answerIndex = id;
	}


	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnClick()
	{
		// Assumes a single ZenveLorQuiz in the scene, since it is looked up by type.
		ZenveLorQuiz quiz = (ZenveLorQuiz)GameObject.FindObjectOfType(typeof(ZenveLorQuiz));
		quiz.AcceptAnswer(this);
	}

	#region Correct stuff

	public void ShowCorrect()
	{
		answerLabel.color = correctLabelColor;
	}

	public IEnumerator DoCorrectEffect()
	{
		ShowCorrect(); // label is green
		yield return new WaitForSeconds(pauseOnCorrectAnswer);
	}
	#endregion

	#region Incorrect stuff
	public void ShowIncorrect()
	{
		backgroundTexture.color = incorrectBackgroundColor;
	}
	
	public IEnumerator DoIncorrectEffect()
	{
		ShowIncorrect(); // background gets greyed
		yield return new WaitForSeconds(pauseOnIncorrectAnswer);
	}
	#endregion
}
