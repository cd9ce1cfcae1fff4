/*
 * Drives the road minigame's NGUI screens for RoadMinigame, whose GameLoop calls Initialize once
 * and then yields on WaitForStart, Countdown and WaitForReplay in turn each round. Between those
 * waits, the loop calls GameStateChanged on every state change, and UpdateTime and UpdateDistance
 * on each running frame. Buttons only set flags that the waiting coroutines poll, and a background
 * press calls the bee's Jump. The fastest winning time, rounded to whole seconds, is kept in
 * PlayerPrefs under its own key, with -1 meaning none.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Bumblebee {

    public class RoadMinigameUI : MonoBehaviour {
        private RoadMinigame game;
        [Header("Intro")]
        public UIWidget introWidget;
        public GameObject startButton;
        [Header("Countdown")]
        public UILabel countdownNumberLabel;
        public AudioClip tickSound;
        public AudioClip goSound;
        [Header("Play")]
        public UIWidget playWidget;
        public UILabel distanceLabel;
        public UILabel timeLabel;
        public GameObject tapBackground;
        [Header("Game Over")]
        public UIWidget gameOverWidget;
        public GameObject replayButton;
        public UILabel gameOverLabel;
        public UILabel recordLabel;
        public GameObject clearRecordButton;

        //called before first frame
        void Start() {
            UIEventListener.Get(startButton).onClick += delegate(GameObject go) { StartButtonClicked(); };
            UIEventListener.Get(replayButton).onClick += delegate(GameObject go) { ReplayButtonClicked(); };
            UIEventListener.Get(clearRecordButton).onClick += delegate(GameObject go) { ClearRecordButtonClicked(); };
            // Only the press half of onPress (state true) triggers a jump; the release is ignored.
            UIEventListener.Get(tapBackground).onPress += delegate (GameObject go, bool state) { if (state) BackgroundTapped(); };
        }

        /// <summary>
        /// GameLoop calls this only once the UI object is active and before any wait method, since
        /// those methods read game.
        /// </summary>
        public void Initialize(RoadMinigame g) {
            game = g;
            countdownNumberLabel.alpha = 0f;
            NGUITools.SetActive(introWidget.gameObject, false);
            NGUITools.SetActive(gameOverWidget.gameObject, false);
            introWidget.transform.localPosition = Vector3.zero;
            gameOverWidget.transform.localPosition = Vector3.zero;
        }
        void BackgroundTapped() {
            // Jump itself ignores taps outside Running or while the bee is airborne.
            game.bumbleBee.Jump();
        }
        void StartButtonClicked() {
            startClicked = true;
        }

        //waits for the player to press the start button
        private bool startClicked;
        public IEnumerator WaitForStart() {
            StartCoroutine(FadeInWidget(introWidget));
            // Reset before waiting, or a click left over from an earlier round would end the wait
            // immediately.
            startClicked = false;
            yield return new WaitUntil(() => startClicked);
            // The fade-out runs on its own, so GameLoop moves to the countdown at once while the
            // panel fades.
            StartCoroutine(FadeOutWidget(introWidget));
        }

        IEnumerator FadeInWidget(UIWidget widget) {
            // The widget is activated first so its tween can run, and alpha starts at 0 so it
            // fades in from invisible.
            NGUITools.SetActive(widget.gameObject, true);
            widget.alpha = 0f;
            TweenAlpha.Begin(widget.gameObject, 0.5f, 1f);
            yield return new WaitForEndOfFrame();
        }

        IEnumerator FadeOutWidget(UIWidget widget) {
            TweenAlpha.Begin(widget.gameObject, 0.5f, 0f);
            yield return new WaitForSeconds(0.5f);
            // Deactivated after the 0.5 s the tween takes, so it is hidden only once fully
            // transparent.
            NGUITools.SetActive(widget.gameObject, false);
        }

        private bool replayClicked;
        void ReplayButtonClicked() {
            replayClicked = true;
        }

        //waits for the player to press the replay button
        public IEnumerator WaitForReplay() {
            if (game.GameWon) {
                // The win time is rounded, so 12.6 s becomes 13; losses never touch the record.
                int time = Mathf.RoundToInt(game.ElapsedTime);
                CheckRecord(time);
                gameOverLabel.text = "You made it in " + time + " seconds!";
            }
            else {
                gameOverLabel.text = "You took too long!";
            }
            UpdateRecordDisplay();
            StartCoroutine(FadeInWidget(gameOverWidget));
            replayClicked = false;
            yield return new WaitUntil(() => replayClicked);
            StartCoroutine(FadeOutWidget(gameOverWidget));
        }

        //called once per frame
        void Update() {

        }

        public void GameStateChanged(RoadMinigame.GameState oldState, RoadMinigame.GameState newState) {
            // The play panel is visible only in Running and hidden in the other three states.
            NGUITools.SetActive(playWidget.gameObject, newState == RoadMinigame.GameState.Running);
        }

        public IEnumerator Countdown() {
            
            // Timeline: 3 at 1 s, 2 at 2 s, 1 at 3 s and GO! at 4 s; the coroutine ends at 4.5 s,
            // when GameLoop switches to Running.
            yield return new WaitForSeconds(1f);
            countdownNumberLabel.text = "3";
            countdownNumberLabel.alpha = 0f;
            TweenAlpha.Begin(countdownNumberLabel.gameObject, 0.25f, 1f);
            NGUITools.PlaySound(tickSound);

            yield return new WaitForSeconds(1f);
            countdownNumberLabel.text = "2";
            countdownNumberLabel.alpha = 0f;
            TweenAlpha.Begin(countdownNumberLabel.gameObject, 0.25f, 1f);
            NGUITools.PlaySound(tickSound);

            yield return new WaitForSeconds(1f);
            countdownNumberLabel.text = "1";
            countdownNumberLabel.alpha = 0f;
            TweenAlpha.Begin(countdownNumberLabel.gameObject, 0.25f, 1f);
            NGUITools.PlaySound(tickSound);

            yield return new WaitForSeconds(1f);
            countdownNumberLabel.text = "GO!";
            countdownNumberLabel.alpha = 0f;
            TweenAlpha.Begin(countdownNumberLabel.gameObject, 0.25f, 1f);
            NGUITools.PlaySound(goSound);

            yield return new WaitForSeconds(0.5f);
            // Started but not awaited, so the bee starts running while GO! is still fading out.
            TweenAlpha.Begin(countdownNumberLabel.gameObject, 0.5f, 0f, 0.5f);
        }

        public void UpdateDistance(float dist) {
            distanceLabel.text = "Distance: " + Mathf.RoundToInt(dist) + "m";
        }

        public void UpdateTime(float time) {
            timeLabel.text = "Time: " + Mathf.RoundToInt(time) + " s";
        }

        #region Record

        void ClearRecordButtonClicked() {
            // Writing -1 stores the no-record value, so the refresh hides the label and this
            // button.
            SetRecord(-1);
            UpdateRecordDisplay();
        }

        //records a time if no time recorded or if time < recordedTime
        void CheckRecord(int time) {
            int recordTime = GetRecord();
            // Equal times keep the existing record: with 15 stored, 13 replaces it but 15 leaves
            // it.
            if (recordTime == -1) {
                SetRecord(time);
            } else if (time < recordTime) {
                SetRecord(time);
            }
        }

        int GetRecord() {
            // Returns -1 when the key has never been saved.
            return PlayerPrefs.GetInt("bumblebee_road_record", -1);
        }

        void SetRecord(int record) {
            PlayerPrefs.SetInt("bumblebee_road_record", record);
            PlayerPrefs.Save();
        }

        void UpdateRecordDisplay() {
            int recordTime = GetRecord();
            if (recordTime != -1) {
                recordLabel.text = "Record: " + recordTime + " seconds";
                NGUITools.SetActive(recordLabel.gameObject, true);
                NGUITools.SetActive(clearRecordButton.gameObject, true);
            } else {
                NGUITools.SetActive(recordLabel.gameObject, false);
                NGUITools.SetActive(clearRecordButton.gameObject, false);
            }
        }

        #endregion
    }
}
