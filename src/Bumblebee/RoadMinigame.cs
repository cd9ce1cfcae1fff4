/*
 * Runs the road minigame as an endless loop of rounds driven by one coroutine: reset,
 * instructions, countdown, a timed running phase, then game over until the player chooses replay.
 * Each phase waits on a RoadMinigameUI coroutine, and every state change goes through SetGameState
 * so the UI can react to it. A round ends as a loss when ElapsedTime passes timeLimit, or as a win
 * when RoadFinishArea calls ReachedFinish. Physics gravity is replaced by gameGravity while the
 * component is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Bumblebee {

    public class RoadMinigame : MonoBehaviour {
        public MinigameCamera minigameCam;
        public RoadBumblebee bumbleBee;

        RoadMinigameUI ui;
        public float timeLimit = 30f;


        /// <summary>
        /// Holds the gravity that was in force before OnEnable replaced it; OnDisable puts it back.
        /// </summary>
        Vector3 storedGravity;
        [Header("Environment")]
        public Vector3 gameGravity = new Vector3(0f, -2f, 0f);

        #region Game state management

        public enum GameState {
            Instructions,
            Countdown,
            Running,
            GameOver
        }

        public GameState CurrentGameState { get; private set; }
        public bool GameWon { get; private set; }
        public float Distance { get; private set; }
        public float ElapsedTime { get; private set; }

        #endregion

        #region Unity events

        void Start () {
            ui = GameObject.FindObjectOfType<RoadMinigameUI>();
            StartCoroutine(GameLoop());
        }
        void SetupEnvironment() {
            storedGravity = Physics.gravity;
            Physics.gravity = gameGravity;
        }

        void RestoreEnvironment() {
            Physics.gravity = storedGravity;
        }

        /// <summary>
        /// OnEnable runs before Start, so the lower gravity is already in place before the first
        /// round begins.
        /// </summary>
        void OnEnable() {

            SetupEnvironment();
        }

        void OnDisable() {
            RestoreEnvironment();
        }

        #endregion

        void ResetGame() {
            Distance = 0f;
            ElapsedTime = 0f;
            GameWon = false;
            var containers = GetComponentsInChildren<ShippingContainer>();
            foreach (var container in containers) {
                container.RestartGame();
            }
            bumbleBee.ResetBee();
        }

        private void SetGameState(GameState s) {
            GameState old = CurrentGameState;
            CurrentGameState = s;
            ui.GameStateChanged(old, CurrentGameState);
        }

        IEnumerator GameLoop () {

            //delay until UI is enabled
            yield return new WaitUntil(() => ui.gameObject.activeSelf);
            ui.Initialize(this);

            while (true) {
                ResetGame();

                SetGameState(GameState.Instructions);
                yield return StartCoroutine(ui.WaitForStart());

                SetGameState(GameState.Countdown);
                yield return StartCoroutine(ui.Countdown());

                SetGameState(GameState.Running);

                // ReachedFinish may switch the state to GameOver between frames; this check then
                // ends the loop without adding more time.
                while (CurrentGameState == GameState.Running) {

                    ElapsedTime += Time.deltaTime;
                    // Clamps any overshoot: with a 30 s limit, 29.99 plus a 0.02 s frame gives
                    // 30.01, which is stored as 30 and ends the round as a loss.
                    if (ElapsedTime > timeLimit) {
                        ElapsedTime = timeLimit;
                        GameWon = false;
                        SetGameState(GameState.GameOver);
                    }
                    // Distance is the bee's local x offset, so progress is measured along its
                    // parent's x axis.
                    Distance = bumbleBee.transform.localPosition.x;
                    ui.UpdateTime(ElapsedTime);
                    ui.UpdateDistance(Distance);
                    yield return new WaitForEndOfFrame();
                }

                yield return StartCoroutine(ui.WaitForReplay());
            }
        }

        /// <summary>
        /// A finish only counts while the round is still running.
        /// </summary>
        public void ReachedFinish() {
            if (CurrentGameState != GameState.Running) {
                return;
            }
            GameWon = true;
            SetGameState(GameState.GameOver);
        }

        void Update () {

        }
    }
}
