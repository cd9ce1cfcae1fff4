/*
 * Drives the preview UI for captured screenshots and videos. Start subscribes to
 * ScreenCaptureManager events and wires the button clicks. A captured item is shown with a save
 * button that fades out after one save request and is restored if saving fails; the exit handlers
 * hide the preview and free its resources. While a video preview is open, other playing
 * AudioSources are muted and then restored in ExitVideo, and an unsaved video file is deleted on
 * exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ScreenshotHandler : MonoBehaviour {
	private static ScreenshotHandler _instance = null;
	/// <summary>
	/// Lazily resolved: the first access searches the scene and caches the result; while none is
	/// found it returns null and searches again on the next access.
	/// </summary>
	public static ScreenshotHandler Instance {
		get {
			if(_instance == null) {
				_instance = FindObjectOfType<ScreenshotHandler>();
			}
			return _instance;
		}
	}

	// Screenshot
	public UITexture ScreenshotTexture;
	public GameObject SaveScreenshotButton;
	public GameObject ExitScreenshotButton;
	/// <summary>
	/// Set once a save is requested, so a second tap shows a toast instead of saving again.
	/// </summary>
	bool hasSavedScreenshot;

	// Video
	public MediaPlayerCtrl VideoPlayer;
	public Texture2D waitingToLoadTexture;
	public GameObject PlayVideoButton;
	public GameObject SaveVideoButton;
	public GameObject ExitVideoButton;
	bool isPlayingVideo;
	bool hasSavedVideo;
	string currentVideo = string.Empty;
	List<AudioSource> mutedAudioSources = new List<AudioSource>();	// used to store any mutd audio sources (e.g. Do Re Mi scenes) so that the audio can be un-muted afterwards

	void Start() {
		ScreenCaptureManager.Instance.screenshotCallback += ScreenshotCaptured;
		ScreenCaptureManager.Instance.screenshotSaveFailedCallback += ScreenshotSaveFailed;
		ScreenCaptureManager.Instance.screenshotSaved += ScreenshotSaved;
		ScreenCaptureManager.Instance.videoCallback += VideoCaptured;
		ScreenCaptureManager.Instance.videoSaveFailedCallback += ScreenshotVideoFailed;
		ScreenCaptureManager.Instance.videoSaved += VideoSaved;

		ScreenshotTexture.gameObject.SetActive(false);
		// Both previews start hidden and are shown only when a capture callback arrives.
		VideoPlayer.gameObject.SetActive(false);

		VideoPlayer.GetComponent<UITexture>().mainTexture = waitingToLoadTexture;
		VideoPlayer.OnEnd += VideoFinished;

		UIEventListener.Get(SaveScreenshotButton).onClick += SaveScreenshot;
		UIEventListener.Get(ExitScreenshotButton).onClick += ExitScreenshot;
		UIEventListener.Get(SaveVideoButton).onClick += SaveVideo;
		UIEventListener.Get(ExitVideoButton).onClick += ExitVideo;
		UIEventListener.Get(PlayVideoButton).onClick += PlayPauseVideo;
		// Tapping the video itself also toggles play and pause.
		UIEventListener.Get(VideoPlayer.gameObject).onClick += PlayPauseVideo;
	}

	private void ScreenshotCaptured(Texture2D tex) {
		// A new screenshot resets the saved flag and restores the save button, which an earlier
		// save may have faded and disabled.
		hasSavedScreenshot = false;

		ScreenshotTexture.mainTexture = tex;
		ScreenshotTexture.gameObject.SetActive(true);
		SaveScreenshotButton.SetActive (true);
		SaveScreenshotButton.GetComponent<UITexture> ().alpha = 1f;
		SaveScreenshotButton.GetComponent<Collider>().enabled = true;
	}

	private void SaveScreenshot(GameObject go) {
		if (ScreenshotTexture.mainTexture != null) {
			if (!hasSavedScreenshot) {
				ScreenCaptureManager.Instance.SaveScreenshot(ScreenshotTexture.mainTexture as Texture2D);
				// Set before the save outcome is known; ScreenshotSaveFailed clears it again.
				hasSavedScreenshot = true;
				StartCoroutine(FadeOutSavedButton(SaveScreenshotButton));
			} else {
				Toast.Instance.AddMessage(Localization.Get("Play.ScreenshotSaved", true));
			}
		}
	}

	private void ScreenshotSaveFailed() {
		hasSavedScreenshot = false;
		SaveScreenshotButton.SetActive (true);
		SaveScreenshotButton.GetComponent<UITexture> ().alpha = 1f;
		SaveScreenshotButton.GetComponent<Collider>().enabled = true;
	}

	private void ScreenshotSaved() {
		// do nothing, there is an iOS pop-up for this.
	}

	private void VideoSaved() {
		// do nothing, there is an iOS pop-up for this.
	}

	/// <summary>
	/// Disables the button's collider, then fades its alpha toward 0 over about one second of real
	/// time and forces 0 at the end, leaving the button active but invisible and unclickable until
	/// a reset.
	/// </summary>
	IEnumerator FadeOutSavedButton(GameObject button) {
		button.GetComponent<Collider>().enabled = false;
		
		float alpha = 1f;
		float timeStart = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - timeStart < 1f) {
			alpha = Mathf.MoveTowards(alpha, 0f, Time.deltaTime);
			button.GetComponent<UITexture>().alpha = alpha;
			yield return new WaitForEndOfFrame();
		}
		button.GetComponent<UITexture>().alpha = 0f;
	}

	private void ExitScreenshot(GameObject go) {
		if (ScreenshotTexture.mainTexture != null) {
			ScreenCaptureManager.Instance.DestroyScreenshotTexture (ScreenshotTexture.mainTexture as Texture2D);
		}
		ScreenshotTexture.gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns true when it consumed the back press by closing an open preview, with the screenshot
	/// checked first; false leaves the press to the caller.
	/// </summary>
	public bool BackButtonPressed() {
		if (ScreenshotTexture.gameObject.activeSelf) {
			ExitScreenshot(gameObject);
			return true;
		} else if (VideoPlayer.gameObject.activeSelf) {
			ExitVideo(gameObject);
			return true;
		}
		return false;
	}

	private void VideoCaptured(bool success, string path) {
		// Cleared first, so after a failed capture SaveVideo does nothing and ExitVideo has no
		// previous path to delete.
		currentVideo = string.Empty;

		if (success) {
			VideoPlayer.GetComponent<UITexture>().mainTexture = waitingToLoadTexture;
			hasSavedVideo = false;
			currentVideo = path;
			VideoPlayer.Stop();

			VideoPlayer.Load("file://" + path);
			// videoReady removes itself when it fires, so this subscription is added once per
			// load.
			VideoPlayer.OnReady += videoReady;

			isPlayingVideo = false;
			PlayVideoButton.SetActive(true);

			VideoPlayer.gameObject.SetActive(true);

			SaveVideoButton.SetActive (true);
			SaveVideoButton.GetComponent<Collider>().enabled = true;
			SaveVideoButton.GetComponent<UITexture> ().alpha = 1f;

			// Records only sources muted here, skipping those already muted and the player's own
			// object, so ExitVideo unmutes just these.
			mutedAudioSources.Clear();
			AudioSource[] audioSources = FindObjectsOfType<AudioSource> ();
			foreach(AudioSource audioSource in audioSources) {
				if (!audioSource.mute && audioSource.gameObject != VideoPlayer.gameObject) {
				audioSource.mute = true;
				mutedAudioSources.Add (audioSource);	
				}
			}
		} else {
			Toast.Instance.AddMessage (Localization.Get("Play.VideoFailed", true), 10f);
		}
	}

	private void ScreenshotVideoFailed() {
		hasSavedVideo = false;
		SaveVideoButton.SetActive (true);
		SaveVideoButton.GetComponent<UITexture> ().alpha = 1f;
		SaveVideoButton.GetComponent<Collider>().enabled = true;
	}

	private void SaveVideo(GameObject go) {
		if (!string.IsNullOrEmpty(currentVideo)) {
			if (!hasSavedVideo) {
				ScreenCaptureManager.Instance.SaveVideoToGallery(currentVideo);
				hasSavedVideo = true;
				StartCoroutine(FadeOutSavedButton(SaveVideoButton));
			} else {
				Toast.Instance.AddMessage(Localization.Get("Play.VideoSaved", true));
			}
		}
	}

	private void ExitVideo(GameObject go) {
		VideoPlayer.Stop();
		VideoPlayer.gameObject.SetActive(false);

		// unmuted any audio sources which were muted so we could play the video (e.g. Do Re Mi scenes)
		foreach (AudioSource audioSource in mutedAudioSources) {
			if (audioSource != null) {	// they could have disappeared from their source scene
				audioSource.mute = false;
			}
		}
		mutedAudioSources.Clear();

		// if we haven't saved the video, we can delete it
		if (!hasSavedVideo && System.IO.File.Exists(currentVideo)) {
			System.IO.File.Delete(currentVideo);
		}
	}

	/// <summary>
	/// The flag flips after acting; the play button is visible only while playback is stopped.
	/// </summary>
	private void PlayPauseVideo(GameObject go) {
		if (isPlayingVideo) {
			VideoPlayer.Stop();
			PlayVideoButton.SetActive(true);
		} else {
			VideoPlayer.Play();
			PlayVideoButton.SetActive(false);
		}

		isPlayingVideo = !isPlayingVideo;
	}

	private void videoReady() {
		VideoPlayer.OnReady -= videoReady;
		VideoPlayer.OnVideoFirstFrameReady += videoFirstFrameReady;
		// Playback starts so the first frame is produced; videoFirstFrameReady stops it at once,
		// leaving the preview paused while isPlayingVideo stays false.
		VideoPlayer.Play();
	}

	private void videoFirstFrameReady() {
		VideoPlayer.Stop();
		VideoPlayer.OnVideoFirstFrameReady -= videoFirstFrameReady;
	}

	/// <summary>
	/// Resetting here makes the next tap start playback again.
	/// </summary>
	private void VideoFinished() {
		isPlayingVideo = false;
		PlayVideoButton.SetActive(true);
	}

	private void OnDestroy() {
		// Unsubscribes only while the manager still exists at teardown.
		if (ScreenCaptureManager.Instance) {
			ScreenCaptureManager.Instance.screenshotCallback -= ScreenshotCaptured;
			ScreenCaptureManager.Instance.videoCallback -= VideoCaptured;
		}
		
		if (ScreenshotTexture.mainTexture != null) {
			ScreenCaptureManager.Instance.DestroyScreenshotTexture (ScreenshotTexture.mainTexture as Texture2D);
		}
	}
}
