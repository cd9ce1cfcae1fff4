using UnityEngine;

/// <summary>
/// The audio choice that opens from the video button of a button bar: scene sound, scene and
/// microphone, microphone only or no sound. Picking one closes the choice on both bars and starts
/// the recording with that sound.
/// </summary>
public class AudioRecordingControls : MonoBehaviour
{
	public GameObject sceneOnlyButtonGO;
	public GameObject sceneAndMicrophoneButtonGO;
	public GameObject microphoneOnlyButtonGO;
	public GameObject noAudioButtonGO;

	void Awake()
	{
		AddChoice(sceneOnlyButtonGO, VideoRecorder.AudioRecordingSource.SceneOnly);
		AddChoice(sceneAndMicrophoneButtonGO, VideoRecorder.AudioRecordingSource.SceneAndMicrophone);
		AddChoice(microphoneOnlyButtonGO, VideoRecorder.AudioRecordingSource.MicrophoneOnly);
		AddChoice(noAudioButtonGO, VideoRecorder.AudioRecordingSource.NoAudio);
	}

	private void AddChoice(GameObject buttonGO, VideoRecorder.AudioRecordingSource source)
	{
		UIEventListener.Get(buttonGO).onClick += delegate(GameObject sender) {
			Logger.Log(this, "Audio source chosen: " + source);
			ButtonBar bar = UIController.Instance.buttonBar;
			bar.HorizontalButtonBar.AudioRecordingControlsGO.HideControls();
			bar.VerticalButtonBar.AudioRecordingControlsGO.HideControls();
			ScreenCaptureManager.Instance.StartRecording(source);
		};
	}

	public void ShowControls()
	{
		NGUITools.SetActive(gameObject, true);
	}

	public void HideControls()
	{
		NGUITools.SetActive(gameObject, false);
	}
}
