/*
 * Runs a multiple-choice quiz using questions parsed at start from a tab-separated text asset.
 * StartQuizForDestination gathers one destination's questions into a round and poses the first.
 * Each answer click arrives through AcceptAnswer, which locks input while ProcessAnswer plays
 * feedback, counts correct answers and advances. After the last question, ShowResult shows the
 * score and tells the scene UI the round is complete.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ZenveLorQuiz : MonoBehaviour {

	public UILabel questionLabel;
	public GameObject questionHolder;
	public GameObject answersHolder;
	public UILabel resultLabel;
	public GameObject answerPrefabGO;
	public GameObject contentHolderGO;
	public AudioClip answerCorrectClip;
	public AudioClip answerIncorrectClip;

	/// <summary>
	/// [NUM] is replaced with the round's correct count.
	/// </summary>
	public string resultsMessage = "You got [NUM] correct!";

	int currentQuestionIndex;
	ZenveLorQuizQuestion currentQuestion;
	public TextAsset questionData;
	List<ZenveLorQuizQuestion> questions = new List<ZenveLorQuizQuestion>();
	List<ZenveLorQuizAnswer> answers = new List<ZenveLorQuizAnswer>();

	#region Startup stuff

	void Start () 
	{
		LoadQuestionData();
		SetQuizVisible(false);
	}

	public void SetQuizVisible(bool visible)
	{
		NGUITools.SetActive(contentHolderGO, visible);
	}

	#endregion

	/// <summary>
	/// Matches questions by exact destination string and poses the first by index, so the
	/// destination needs at least one question.
	/// </summary>
	public void StartQuizForDestination(string dest)
	{
		NGUITools.SetActive(questionHolder, true);
		NGUITools.SetActive(answersHolder, true);
		NGUITools.SetActive(resultLabel.gameObject, false);

		currentRound.Clear();
		foreach(ZenveLorQuizQuestion q in questions)
		{
			if(q.destination == dest)
			{
				currentRound.Add(q);
			}
		}

		Debug.Log("There are " + currentRound.Count + " questions for " + dest);

		correctThisRound = 0;
		roundQuestionIndex = 0;
		SetQuizVisible(true);
		PoseQuestion(currentRound[roundQuestionIndex]);
		ZenveLorSceneUI ui = (ZenveLorSceneUI)GameObject.FindObjectOfType(typeof(ZenveLorSceneUI));
		ui.ShowQuizButton(false);

		ui.scene.map.showDestinationPics = false;
	}

	#region Question stuff

	/// <summary>
	/// Shows the score, waits 2 s before telling the scene UI the round is done, then hides the
	/// label 2 s later.
	/// </summary>
	IEnumerator ShowResult()
	{
		NGUITools.SetActive(questionHolder, false);
		NGUITools.SetActive(answersHolder, false);
		NGUITools.SetActive(resultLabel.gameObject, true);
		resultLabel.text = resultsMessage.Replace("[NUM]", correctThisRound.ToString());
		yield return new WaitForSeconds(2f);
		ZenveLorSceneUI ui = (ZenveLorSceneUI)GameObject.FindObjectOfType(typeof(ZenveLorSceneUI));
		ui.QuizRoundComplete();
		yield return new WaitForSeconds(2f);
		NGUITools.SetActive(resultLabel.gameObject, false);
	}

	/// <summary>
	/// Each non-blank line is a type and data separated by the first tab, so data may contain
	/// further tabs. D starts a new question for the named destination and adds it to the list at
	/// once, Q sets its text, A adds an option, and A* adds one and marks it correct. Several
	/// questions for one place each need their own D line.
	/// </summary>
	void LoadQuestionData() {
		
		string questionDataString = questionData.text;
		
		System.IO.StringReader sr = new System.IO.StringReader(questionDataString);

		ZenveLorQuizQuestion q = new ZenveLorQuizQuestion();
		string line;
		while ((line = sr.ReadLine()) != null)
		{
			
			if(line.Trim() == string.Empty)
				continue;
			string[] parts = line.Split(new char[] {'\t'}, 2);
			string type = parts[0];
			string data = parts[1];
			if(type == "D") {	// New destination! add the question we've been building up
				q = new ZenveLorQuizQuestion();
				q.destination = data;
				q.answerOptions = new List<string>();
				q.correctAnswerIndex = -1;
				questions.Add(q);
				Debug.Log("Added a question for [" + q.destination + "]");
			}
			if(type == "Q") {
				q.questionText = data;
			}
			if(type == "A" || type == "A*") {
				q.answerOptions.Add(data);
				if(type == "A*") {
					// The index is the option's position so far, so A, A*, A gives 1; with several
					// A* lines the last one wins.
					q.correctAnswerIndex = q.answerOptions.Count - 1;
				}
			}
		}
	}

	enum QuizState
	{
		WaitingForAnswer,
		HandlingAnswer
	}
	/// <summary>
	/// Starts in HandlingAnswer so clicks before the first question are ignored.
	/// </summary>
	QuizState state = QuizState.HandlingAnswer;
	
	List<ZenveLorQuizQuestion> currentRound = new List<ZenveLorQuizQuestion>();	// questions pertaining to a specific destination round
	int roundQuestionIndex;
	int correctThisRound;
	
	/// <summary>
	/// Replaces the previous answer buttons with one per option, spaced 80 units apart and sliding
	/// in from x -1000 over 0.5 s with a 0.2 s stagger, so the third lands at y -160 after a 0.4 s
	/// delay. Each button's index equals its place in answers, which ProcessAnswer uses to
	/// highlight the correct one.
	/// </summary>
	void PoseQuestion(ZenveLorQuizQuestion q) {
		answers.Clear();
		currentQuestion = q;
		questionLabel.text = currentQuestion.questionText;

		Utility.DestroyAllChildren(answersHolder.transform);

		for(int i = 0; i < currentQuestion.answerOptions.Count; i++)
		{
			GameObject answer = NGUITools.AddChild(answersHolder, answerPrefabGO);
			answer.transform.localPosition = new Vector3(-1000f, -i * 80, 0f);
			TweenPosition tp = TweenPosition.Begin(answer, 0.5f, new Vector3(0f, -i * 80, 0f));
			tp.delay = i * 0.2f;
			ZenveLorQuizAnswer ans = answer.GetComponent<ZenveLorQuizAnswer>();
			ans.Initialize(currentQuestion.answerOptions[i], i);
			answers.Add(ans);
		}
		
		state = QuizState.WaitingForAnswer;
	}
	
	/// <summary>
	/// Only the first click per question is handled; later clicks are dropped until PoseQuestion
	/// reopens input.
	/// </summary>
	public void AcceptAnswer(ZenveLorQuizAnswer a) {
		if (state == QuizState.HandlingAnswer) {
			return;
		}
		state = QuizState.HandlingAnswer;
		StartCoroutine(ProcessAnswer(a));
		
	}
	
	IEnumerator ProcessAnswer(ZenveLorQuizAnswer a) {
		if(a.answerIndex == currentQuestion.correctAnswerIndex) {
			Debug.Log("Correct");
			correctThisRound++;
			NGUITools.PlaySound(answerCorrectClip);
			yield return StartCoroutine(a.DoCorrectEffect());
		} else {
			Debug.Log("Incorrect");
			NGUITools.PlaySound(answerIncorrectClip);
			answers[currentQuestion.correctAnswerIndex].ShowCorrect();
			yield return StartCoroutine(a.DoIncorrectEffect());
		}
		// After the last question the state stays HandlingAnswer, so no clicks are accepted until
		// a new round starts.
		roundQuestionIndex++;

		// next question
		if(roundQuestionIndex >= currentRound.Count)
		{
			// done all the questions
			yield return StartCoroutine(ShowResult());
		}
		else{
			PoseQuestion(currentRound[roundQuestionIndex]);
		}
	}
	
	#endregion
	
	#region Update methods

	void Update () {


	}

	public class ZenveLorQuizQuestion
	{
		public string destination;
		public string questionText;
		public List<string> answerOptions;
		public int correctAnswerIndex;

	}
	
	#endregion
}
