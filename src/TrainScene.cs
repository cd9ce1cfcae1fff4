/*
 * Switches between two mutually exclusive views, the train and the track, and keeps the track's
 * loop animation playing while it shows. The user entry points also play an all-aboard sound when
 * switching to the track and report the new state.
 */
using UnityEngine;

public class TrainScene : MonoBehaviour {

    public AudioSource whistleAudio;
    public GameObject trainScene;
    public GameObject trackScene;

    private bool showingTrain;

    public AudioClip allAboardClip;
    
    private void Start() {
        // Start shows the train without any sound; only user switches play the clip.
        ShowTrainScene(true);
    }

    void Update() {
        
    }

    public void PlayWhistle() {
        whistleAudio.Play();
    }

    void ShowTrainScene(bool e) {
        showingTrain = e;
        trainScene.SetActive(showingTrain);
        trackScene.SetActive(!showingTrain);
        if (!showingTrain) {
            var anim = trackScene.GetComponentInChildren<Animation>();
            if (!anim.IsPlaying("loop")) {
                anim.Play("loop");
            }
        }
    }

    public void UserShowTrainScene(bool e) {
        ShowTrainScene(e);
        if (!showingTrain) {
            NGUITools.PlaySound(allAboardClip);
        }
    }

    public bool UserToggleScene() {
        UserShowTrainScene(!showingTrain);
        return showingTrain;
    }
}
