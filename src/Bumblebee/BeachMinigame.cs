/*
 * Runs the beach round as an endless coroutine. It resets obstacles and the bee, shows
 * instructions, runs a countdown, then tracks time and distance each frame until time runs out or
 * the finish is reached, then waits for replay. Each state change goes to the UI with both old and
 * new state. While enabled, global gravity is swapped for gameGravity and restored on disable.
 */
using UnityEngine;
using System.Collections;

namespace Bumblebee {
	public class BeachMinigame : MonoBehaviour {
		public MinigameCamera minigameCam;
		public BeachBumblebee bumbleBee;
		
		public float timeLimit = 30f;
		BeachMinigameUI ui;
		
		[Header("Environment")]
		public Vector3 gameGravity = new Vector3(0f, -2f, 0f);
		/// <summary>
		/// Global gravity saved in OnEnable so OnDisable can put it back.
		/// </summary>
		Vector3 storedGravity;
		
		public GameState CurrentGameState { get; private set; } 
		
		public bool GameWon { get; private set; }
		public float Distance { get; private set; }
		public float ElapsedTime { get; private set; }
		
		public enum GameState{ Instructions, Countdown, Running, GameOver } 

		void Start() {
			ui = GameObject.FindObjectOfType<BeachMinigameUI>();
			StartCoroutine(GameLoop() );
		}
		
		private void SetupEnvironment() {
			storedGravity = Physics.gravity;
			Physics.gravity = gameGravity;
		}
		
		private void RestoreEnvironment() {
			Physics.gravity = storedGravity;
		}

		void OnEnable() {
			SetupEnvironment();
		}
		
		void OnDisable() {
			RestoreEnvironment();
		}

		private void ResetGame() {
			Distance = 0f;
			ElapsedTime = 0f;
			GameWon = false;
			
			// Passing true includes inactive obstacles, so those hidden by hits last round come
			// back.
			BeachObstacle[] obstacles = GetComponentsInChildren<BeachObstacle>(true);
			foreach(BeachObstacle obs in obstacles)
				NGUITools.SetActive(obs.gameObject, true);
			
			bumbleBee.ResetBee();
		}
		
		private void SetGameState(GameState s) {
			GameState oldState = CurrentGameState;
			CurrentGameState = s;
			ui.GameStateChanged(oldState, CurrentGameState);
		}
		
		private IEnumerator GameLoop() {
			// The UI must be active before Initialize and the first state change reach it.
			yield return new WaitUntil(() => { return ui.gameObject.activeSelf; });
			ui.Initialize(this);
			
			while(true) {
				ResetGame();
				SetGameState(GameState.Instructions);
				yield return StartCoroutine(ui.WaitForStart() );
				
				SetGameState(GameState.Countdown);
				yield return StartCoroutine(ui.Countdown() );
				
				SetGameState(GameState.Running);
				
				// Ends when the time limit or ReachedFinish, called from the finish trigger, sets
				// GameOver.
				while(CurrentGameState == GameState.Running) {
					ElapsedTime += Time.deltaTime;
					
					if(ElapsedTime > timeLimit) {
						// Clamped so the shown time never passes the limit.
						ElapsedTime = timeLimit;
						GameWon = false;
						SetGameState(GameState.GameOver);
					}
					
					// Distance is the bee's local x, the axis MoveForward advances.
					Distance = bumbleBee.transform.localPosition.x;
					
					ui.UpdateTime(ElapsedTime);
					ui.UpdateDistance(Distance);
					
					yield return new WaitForEndOfFrame();
				}
				
				yield return StartCoroutine(ui.WaitForReplay() );
			}
		}

		public void ReachedFinish() {
			GameWon = true;
			SetGameState(GameState.GameOver);
		}
		
		void Update () {

		}
	}
}
