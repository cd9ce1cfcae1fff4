using System;
using System.IO;
using AOT;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using UnityEngine.Audio;

public class ScreenCaptureManager : MonoBehaviour 
{
	public delegate void CaptureEventCallback();
	public event CaptureEventCallback screenshotSaved;
	public event CaptureEventCallback videoSaved;
	public event CaptureEventCallback screenshotSaveFailedCallback;
	public event CaptureEventCallback videoSaveFailedCallback;
	
	private static ScreenCaptureManager _instance;
	public static ScreenCaptureManager Instance {
		get {
			if (_instance == null)
				_instance = FindObjectOfType (typeof(ScreenCaptureManager)) as ScreenCaptureManager;
			return _instance;
		}
	}

	public Material DefaultScreencaptureWatermarkMaterial;
	public Material CurrentScreenCaptureWatermarkMaterial { get; set; }

	public float DefaultCaptureSizeWhereWatermarkIsScale1 = 2500;
	public float CurrentCaptureSizeWhereWatermarkIsScale1 { get; set; }

	public UISprite flashSprite;
	public AudioClip cameraSound;

	public VideoRecorder videoRecorder { get; private set; }
	
	private bool doingScreenshot;
	private bool videoRecordingSupported;
	public bool VideoRecordingSupported 
	{
		get {
			if (videoRecorder == null) {
				SetupVideoRecording();
			}

			return videoRecordingSupported;
		}
	}

	public AudioMixerGroup MicrophoneMixerGroup;

	public void Start()
	{
		CurrentScreenCaptureWatermarkMaterial = DefaultScreencaptureWatermarkMaterial;
		CurrentCaptureSizeWhereWatermarkIsScale1 = DefaultCaptureSizeWhereWatermarkIsScale1;
		flashSprite.alpha = 0;

		if (videoRecorder == null) {
			SetupVideoRecording();
		}
	}

	private void SetupVideoRecording() {
		Logger.Log(this, "Using Android video recorder");
		videoRecorder = ColARManager.Instance.ARCamera.gameObject.AddComponent<VideoRecorderAndroid>();
		videoRecordingSupported = videoRecorder.Initialize(MicrophoneMixerGroup);
	}

	/// <summary>Starts video recording using same size as screen.</summary>
	public void StartRecording(VideoRecorder.AudioRecordingSource audioSource)
	{
		if (audioSource == VideoRecorder.AudioRecordingSource.SceneAndMicrophone 
			|| audioSource == VideoRecorder.AudioRecordingSource.MicrophoneOnly) 
		{
			if (MicrophonePermissionChecker.CheckMicrophonePermission() != MicrophonePermissionChecker.MicrophonePermission.Granted)
			{
				StartCoroutine(GetMicrophonePermissionBeforeRecording(audioSource));
				return;
			}
		}

		if (!QuiverHelperFunctions.CheckWriteExternalStoragePermission())
		{
			StartCoroutine(GetExternalStoragePermissionVideo(audioSource));
			return;
		}
			
		_StartRecording(audioSource);
	}

	private void _StartRecording(VideoRecorder.AudioRecordingSource audioSource)
	{
		if (!videoRecorder.IsRecording)
		{
			UIController.Instance.buttonBar.NotifyRecordingStarted();
			videoRecorder.StartRecording(VideoRecordCompletionHandler, CurrentScreenCaptureWatermarkMaterial, audioSource);
		}
	}

	private int externalStoragePermission = -1;
	public void ExternalStoragePermissionCallback(string value)
	{
		externalStoragePermission = bool.Parse(value) ? 1 : 0;
	}

	private bool canDeleteScreenshotTexture = true;

	IEnumerator GetExternalStoragePermissionScreenShot()
	{
		UIController.Instance.OverrideHomeScreenAfterAppPause = true;
		externalStoragePermission = -1;
		QuiverHelperFunctions.RequestExternalStoragePermissionWithCallback(gameObject, "ExternalStoragePermissionCallback");
		yield return new WaitUntil(() => externalStoragePermission != -1);
		UIController.Instance.OverrideHomeScreenAfterAppPause = false;
		if (externalStoragePermission == 1)
		{
			TakeScreenshot();
		}
		else
		{
			Toast.Instance.AddMessage(Localization.Get("VideoRecording.ExternalStoragePermission"));
		}
	}

	IEnumerator GetExternalStoragePermissionVideo(VideoRecorder.AudioRecordingSource audioSource)
	{
		UIController.Instance.OverrideHomeScreenAfterAppPause = true;
		externalStoragePermission = -1;
		QuiverHelperFunctions.RequestExternalStoragePermissionWithCallback(gameObject, "ExternalStoragePermissionCallback");
		yield return new WaitUntil(() => externalStoragePermission != -1);
		UIController.Instance.OverrideHomeScreenAfterAppPause = false;
		if (externalStoragePermission == 1)
		{
			StartRecording(audioSource);
		}
		else
		{
			Toast.Instance.AddMessage(Localization.Get("VideoRecording.ExternalStoragePermission"));
		}
	}

	public void MicrophonePermissionCallback(string value)
	{
		MicrophonePermissionChecker.permission = bool.Parse(value) ? MicrophonePermissionChecker.MicrophonePermission.Granted : MicrophonePermissionChecker.MicrophonePermission.Denied;
	}

	IEnumerator GetMicrophonePermissionBeforeRecording(VideoRecorder.AudioRecordingSource audioSource)
	{
		UIController.Instance.OverrideHomeScreenAfterAppPause = true;
		MicrophonePermissionChecker.RequestMicrophonePermission();
		yield return new WaitUntil(() => MicrophonePermissionChecker.permission != MicrophonePermissionChecker.MicrophonePermission.Unknown);
		UIController.Instance.OverrideHomeScreenAfterAppPause = false;
		if (MicrophonePermissionChecker.permission == MicrophonePermissionChecker.MicrophonePermission.Granted)
		{
			StartRecording(audioSource);
		}
		else
		{
			Toast.Instance.AddMessage(Localization.Get("VideoRecording.MicrophonePermissionAndroid"));
		}
	}

	public event VideoCallback videoCallback;
	public delegate void VideoCallback(bool success, string url);
	private void VideoRecordCompletionHandler(bool success, string path)
	{
		Toast.Instance.RemoveMessages(Localization.Get("Play.VideoSaving"));
		UIController.Instance.buttonBar.NotifiyRecordingStopped();
		if (videoCallback != null) 
		{
			videoCallback(success, path);
		}
		else
		{
			if (success)
			{
				SaveVideoToGallery(path);
			}
			else {
				Toast.Instance.AddMessage(Localization.Get("Play.VideoFailed"), 10f);
				if (videoSaveFailedCallback != null)
				{
					videoSaveFailedCallback();
				}
			}
		}

	}
	
	static int saveVideoToCameraRollStatus = -1;
	[MonoPInvokeCallbackAttribute (typeof(IOSSaveToCameraRoll.SaveToCameraRollCallback))]
	static void SaveVideoToCameraRollCallback(bool success)
	{
		saveVideoToCameraRollStatus = success ? 1 : 0;
	}
	IEnumerator SaveVideoToCameraRoll(string path)
	{
		UIController.Instance.OverrideHomeScreenAfterAppPause = true;
		saveVideoToCameraRollStatus = -1;
		IOSSaveToCameraRoll.saveVideoToCameraRoll(path, SaveVideoToCameraRollCallback);
		yield return new WaitUntil(() => saveVideoToCameraRollStatus != -1);
		UIController.Instance.OverrideHomeScreenAfterAppPause = false;
		if (saveVideoToCameraRollStatus == 1)
		{
			if (videoSaved != null)
			{
				videoSaved();
			}
			PlayMakerFSM.BroadcastEvent("SavedVideo");

			if (Toast.Instance != null) 
			{
                Toast.Instance.AddMessage(Localization.Get("Play.VideoSaved"));
            }
		}
		else
		{
			if (videoSaveFailedCallback != null)
			{
				videoSaveFailedCallback();
			}
			if (Toast.Instance != null) 
			{
				Toast.Instance.AddMessage(Localization.Get("Play.VideoFailediOSPrivacy"));
			}
		}
	}

	public void SaveVideoToGallery(string path)
	{
		QuiverHelperFunctions.AddMediaToGallery(path);
		if (videoSaved != null)
		{
			videoSaved();
		}
		PlayMakerFSM.BroadcastEvent("SavedVideo");

		if (Toast.Instance != null) 
		{
            Toast.Instance.AddMessage(Localization.Get("Play.VideoSaved"));
        }
	}

	/// <summary>
	/// Stops the recording.
	/// </summary>
	public void StopRecording()
	{
		if (videoRecorder.IsRecording)
		{
			UIController.Instance.buttonBar.NotifyRecordingPending();
			videoRecorder.StopRecording();
		}
	}

	public void TakeScreenshot()
	{
		if (doingScreenshot)
		{
			return;
		}

#if UNITY_ANDROID
		if (!QuiverHelperFunctions.CheckWriteExternalStoragePermission())
		{
			StartCoroutine(GetExternalStoragePermissionScreenShot());
			return;
		}
#endif
		Logger.Log(this, "Take Screenshot");
		
		doingScreenshot = true;
		UIController.Instance.buttonBar.NotifyScreenshotProcessStarted();
		AudioSource.PlayClipAtPoint(cameraSound, Vector3.zero);
		UIController.Instance.ShowUI(false);

		// set the shader's _WatermarkScale property - this will make the watermark height relative to the render texture height.  So if the screenshot needs to be capture at effectivly 2500 x 2500 (for example), the watermark scale should be the same as the screenshot scale.  e.g. 4 to make it the same size as the rendertexture
		CurrentScreenCaptureWatermarkMaterial.SetFloat("_WatermarkScale", Screen.height / CurrentCaptureSizeWhereWatermarkIsScale1);
		
		// set the shader's _RenderTextureWidth and _RenderTextureHeight properties - this is so it can recalculate it's aspect ratio for a non square render target texture.  see the comments in the shader file for more details
		CurrentScreenCaptureWatermarkMaterial.SetFloat("_RenderTextureWidth", Screen.width);
		CurrentScreenCaptureWatermarkMaterial.SetFloat("_RenderTextureHeight", Screen.height);
		
		// choose the long edge of the screen and make it 1280, adjusting the other edge to compensate.
		int screenWidth = Screen.width;
		int screenHeight = Screen.height;
		if (Screen.width > Screen.height && Screen.width > 1280)
		{
			screenWidth = 1280;
			screenHeight = (int)(1280f * Screen.height / Screen.width);
		}
		else if (Screen.height > Screen.width && Screen.height > 1280)
		{
			screenHeight = 1280;
			screenWidth = (int)(1280f * Screen.width / Screen.height);
		}

		ScreenshotCapturer.CaptureScreenshot(ColARManager.Instance.ARCamera, screenWidth, screenHeight, CurrentScreenCaptureWatermarkMaterial, CapturedScreenshot);
	}

	public delegate void ScreenshotCallback(Texture2D screenshot);
	public event ScreenshotCallback screenshotCallback;

	private void CapturedScreenshot(Texture2D tex)
	{
		UIController.Instance.ShowUI(true);
		
		TweenAlpha tw = TweenAlpha.Begin (flashSprite.gameObject, 1, 0);
		tw.from = 0.9f;

		canDeleteScreenshotTexture = true;
				
		// if someone else is defining the callback, let them do what they want with the Texture2D.  Otherwise save it here.
		if (screenshotCallback != null)
		{
			screenshotCallback(tex);
		}
		else 
		{
			SaveScreenshot(tex);
			DestroyScreenshotTexture(tex);
		}

		doingScreenshot = false;
	}

	public void DestroyScreenshotTexture(Texture2D tex)
	{
		StartCoroutine(DestroyScreenshotTextureCO(tex));
		UIController.Instance.buttonBar.NotifyScreenshotProcessStopped();
	}

	IEnumerator DestroyScreenshotTextureCO(Texture2D tex)
	{
		yield return new WaitUntil(() => canDeleteScreenshotTexture);

		Destroy (tex);
	}

	public void SaveScreenshot(Texture2D tex)
	{
		canDeleteScreenshotTexture = false;
		System.DateTime currentTime = System.DateTime.Now;
		string filename = "Quiver_" + currentTime.Ticks + ".png";
		string folder = Path.Combine(QuiverHelperFunctions.GetDCIMPath(), Application.productName);
		if (!Directory.Exists (folder)) 
		{
			Directory.CreateDirectory (folder); 
		}

		string path = Path.Combine(folder, filename);

		StartCoroutine(SavePNGAsync(tex, path));
	}

	IEnumerator SavePNGAsync(Texture2D tex, string path)
	{
			bool isComplete = false;
			bool wasSuccessful = false;
			string data = string.Empty;

			QuiverHelperFunctions.SaveTextureIDAsPNGAsync(tex, path, true, new QuiverHelperFunctions.SaveAsPNGAsyncCallback((_data) =>
			{
				data = _data;
				wasSuccessful = true;
				isComplete = true;
			}, 
			(_data) => 
			{
				data = _data;
				wasSuccessful = false;
				isComplete = true;
			}));

			yield return new WaitUntil(() => isComplete);

			canDeleteScreenshotTexture = true;	
			if (wasSuccessful)
				ScreenshotComplete (data);
			else 
				ScreenshotSaveToPhotoAlbumFailed (data);
	}
	
	static int savePhotoToCameraRollStatus = -1;
	[MonoPInvokeCallbackAttribute (typeof(IOSSaveToCameraRoll.SaveToCameraRollCallback))]
	static void SavePhotoToCameraRollCallback(bool success)
	{
		savePhotoToCameraRollStatus = success ? 1 : 0;
	}
	IEnumerator SavePhotoToCameraRoll(string path)
	{
		UIController.Instance.OverrideHomeScreenAfterAppPause = true;
		savePhotoToCameraRollStatus = -1;
		IOSSaveToCameraRoll.savePhotoToCameraRoll(path, SavePhotoToCameraRollCallback);
		yield return new WaitUntil(() => savePhotoToCameraRollStatus != -1);
		UIController.Instance.OverrideHomeScreenAfterAppPause = false;
		if (savePhotoToCameraRollStatus == 1)
		{
			ScreenshotSaveToPhotoAlbumComplete();
			Logger.Log (this, "Screenshot complete");
		}
		else
		{
			ScreenshotSaveToPhotoAlbumFailed("Permission Denied");
		}
	}
	
	private void ScreenshotComplete(string filename)
	{
		QuiverHelperFunctions.AddMediaToGallery(filename);
		ScreenshotSaveToPhotoAlbumComplete();		

		ColARTarget pg = ColARManager.Instance.ActivePage;
		string trackingCode = pg == null ? "NONE" : pg.PageCode;
		AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_UI, AnalyticsManager.GA_EV_SSTAKEN, trackingCode, 0);
		Logger.Log (this, "Screenshot complete: " + trackingCode + ", " + filename);
		UIController.Instance.buttonBar.NotifyScreenshotProcessStopped();
	}

	// Called when a screenshot image has been saved to the photo ablum
	public void ScreenshotSaveToPhotoAlbumComplete()
	{
		Logger.Log (this, "Screenshot saved to Photo Album");
		if (screenshotSaved != null)
		{
			screenshotSaved();
		}
		
		PlayMakerFSM.BroadcastEvent("SavedScreenshot");

		Toast.Instance.AddMessage(Localization.Get("Play.ScreenshotSaved"));
	}
	
	public void ScreenshotSaveToPhotoAlbumFailed(string msg)
	{
		Logger.Log (this, "Screenshot NOT saved to Photo Album: " + msg);
		Toast.Instance.AddMessage(Localization.Get("Play.ScreenshotFailed"), 10f);
		
		if (screenshotSaveFailedCallback != null)
		{
			screenshotSaveFailedCallback();
		}
	}
}
