using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using System;

/// <summary>
/// Base for platform recorders: sizes the video and guards that stop runs only once per start.
/// </summary>
public abstract class VideoRecorder : MonoBehaviour {

	public enum AudioRecordingSource
	{
		SceneOnly,
		SceneAndMicrophone,
		MicrophoneOnly,
		NoAudio
	};

	public bool IsRecording {
		get { return isRecording; }
	}

	protected bool isRecording;
	
	protected int vidWidth;
	protected int vidHeight;

	protected string videoName;

	protected int framesRecorded = 0;
	
	protected System.Action<bool, string> videoRecordingCompletionHandler;

	protected AudioMixerGroup MicrophoneMixer;
		
	private bool canStop;

	protected abstract bool InitializeVideoRecording();

	protected abstract void StartRecordingInternal(AudioRecordingSource audioSource, Material ScreenCaptureWatermarkMaterial);

	protected abstract void StopRecordingInternal();

	private void Start() {
		ConfigureVideoSize();
	}

	public bool Initialize(AudioMixerGroup microphoneMixer) {
		MicrophoneMixer = microphoneMixer;
		return InitializeVideoRecording();
	}

	/// <summary>
	/// Rounds to the nearest even number, e.g. 405.3 becomes 406.
	/// </summary>
	private int RoundToEven(float i) {
		return (Mathf.RoundToInt(i / 2f) * 2);
	}

	/// <summary>
	/// Caps the larger side at 720 and derives the other from the screen aspect ratio.
	/// </summary>
	private void ConfigureVideoSize() {
		// keeping the video small makes encoding & uploading faster.
		int VID_MAX_DIMENSION_PIXELS_PORTRAIT = 720;

		vidWidth = Screen.width;
		vidHeight = Screen.height;

		if (!AppSettings.Instance.IsAmazonBuild) {

			float ASPECT_RATIO = (float)Screen.width / (float)Screen.height;

			// we don't care about width/height of video, but care that the aspect ratio remains the same. so whichever is larger, resize that, and update the other axis to keep the same aspect ratio.
			if (vidWidth > VID_MAX_DIMENSION_PIXELS_PORTRAIT) {
				vidWidth = VID_MAX_DIMENSION_PIXELS_PORTRAIT;
				vidHeight = RoundToEven(vidWidth / ASPECT_RATIO);
			}

			if (vidHeight > VID_MAX_DIMENSION_PIXELS_PORTRAIT) {
				vidHeight = VID_MAX_DIMENSION_PIXELS_PORTRAIT;
				vidWidth = RoundToEven(vidHeight * ASPECT_RATIO);
			}

		}

		Logger.Log (this, "Screen size: " + Screen.width + "x" + Screen.height + ", Video recording size: " + vidWidth + "x" + vidHeight);
	}
	
	/*
		completionHandler will be called when recording is completed with a boolean determining if the recording has been completed 
		successfully as first argument and the filenam aas second parameter. 
	*/
	public void StartRecording (System.Action<bool, string> completionHandler, Material ScreenCaptureWatermarkMaterial, AudioRecordingSource audioSource)
	{
		// Tick count gives a new name for each recording.
		videoName = "Spectacular_" + DateTime.Now.Ticks;
		
		videoRecordingCompletionHandler = completionHandler;
		
		StartRecordingInternal(audioSource, ScreenCaptureWatermarkMaterial);

		// Set only after the internal start, so StopRecording before any start does nothing.
		canStop = true;
	}
	
	public void StopRecording ()
	{
		// Ensures StopRecordingInternal runs at most once per StartRecording.
		if (canStop) {
			canStop = false;
			StopRecordingInternal();
		}
	}
}
