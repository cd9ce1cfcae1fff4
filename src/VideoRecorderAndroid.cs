using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

/// <summary>
/// This script uses the android AndroidVideoCapture library to record the screen AND audio and create a video file when the build target is android!!
/// </summary>
public class VideoRecorderAndroid : VideoRecorder
{
    // unity audio source instance - this plays back the microphone input so that it can be captured
    private static AudioSource micAudio = null;
    
    // this is to generate the video via the screen capture facility - this gets attached to the camera
    private AndroidVideoRecordCamera _camera = null;

    // this is our java androidvideocapture object instance - takes care of mixing audio and video
    private AndroidJavaObject AndroidVideoCapture;

    // we need to store the material we need to use for screen capture when requesting the external storage permission as call to request permission is async
    private Material lastScreenCaptureWatermarkMaterial = null;
    
    // the frame rate that we have set the VideoRecorded to use
    private int videoFrameRate = 30;

    // the bit rate that we have set the VideoRecorded to use
    private int videoBitRate = 500000; // 0.5 mbps

    // we store the last used audio source type used in the StartRecordingInternal method in case we need to recall it after completing permission check
    private VideoRecorder.AudioRecordingSource lastAudioSource = VideoRecorder.AudioRecordingSource.NoAudio;

    // this is to store the audio we get from the internal reference - i.e. audio played in the game
    private AndroidVideoRecordAudio audioRecorder = null;
    
    // this is to store the audio we get from the microphone
    private AndroidVideoRecordAudio micRecorder = null;

    /// <summary>
    /// This is to specify whether we are recording audio or not - if we do then we add the final mixing step
    /// </summary>
    private bool recordingAudio = false;

    // this is the name of the temporary video file we create
    private string tmpVideoFilename = string.Empty;

    // this is the final video file name
    private string finalVideoFilename = string.Empty;

    // we need to make sure things are an even number
    int RoundToEven(float i)
    {
        // Halves, rounds to the nearest integer, then doubles, so any float becomes an even int.
        // For example, 719.6 becomes 359.8, then 360, then 720.
        return Mathf.RoundToInt(i / 2) * 2;
    }

    /// <summary>
    /// Returns false without adding the camera component when the Java side cannot be set up, so
    /// _camera stays null in that case.
    /// </summary>
    protected override bool InitializeVideoRecording()
    {
        Logger.Log(this, "InitializeVideoRecording");

        if (InitializeAndroidVideoCapture())
        {
            // create video recorder and set parameters
            _camera = gameObject.AddComponent<AndroidVideoRecordCamera>();
            _camera.Initialize(AndroidVideoCapture);
        }
        else
        {
            Logger.LogError(this, "Error while trying to initialize video recording");
            return false;
        }

        return true;
    }

    private bool InitializeAndroidVideoCapture()
    {
        // Check that Android version is >= 18
        using (AndroidJavaClass VERSION = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            // API level 18 is the lowest accepted here. Below it, the method returns before any
            // Java capture object is created, and AndroidVideoCapture stays null.
            var SDK_INT = VERSION.GetStatic<int>("SDK_INT");
            Logger.Log(this, "Android version detected: " + SDK_INT);
            if (SDK_INT < 18)
            {
                Logger.LogError(this, "Android version too old to support Video Recording.");
                return false;
            }
        }

        // get a reference to the current activity - the UnityPlayerActivity
        AndroidJavaObject activity = null;
        // The Unity activity is handed to the Java Initialize call as its only argument.
        using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        }

        // get a reference to the AndroidVideoCapture class
        this.AndroidVideoCapture = new AndroidJavaObject("com.quiver.AndroidVideoCapture");

        // If Initialize fails, the Java object is still kept in AndroidVideoCapture. OnDestroy
        // disposes it either way.
        if (this.AndroidVideoCapture.Call<bool>("Initialize", new System.Object[] { activity }))
        {
            Logger.Log(this, "Initialized Android Video Capture");
        }
        else
        {
            Logger.LogError(this, "Could not initialize Android Video Capture");
            return false;
        }

        // set recording toggle to off - NOTE THAT ISRECORDING BOOLEAN IS SET TRUE/FALSE BY VIDEORECORDER BASE CLASS IN STARTRECORDING METHOD
        this.isRecording = false;

        Logger.Log(this, "VideoFrameRate = " + videoFrameRate);
        Logger.Log(this, "1.0f / videoFrameRate = " + (1.0f / videoFrameRate));

        return true;
    }

    // Use this for destruction
    void OnDestroy()
    {
        // Clearing the field after Dispose makes later start and stop calls take their "not
        // initialized" branch instead of using a released Java reference.
        if (this.AndroidVideoCapture != null)
        {
            this.AndroidVideoCapture.Dispose();
        }
        this.AndroidVideoCapture = null;
    }

    /// <summary>
    /// Returns false only for NoAudio. Every other source returns true, even when no recorder could
    /// be attached. StopRecordingInternal then ends up with null mux arguments and reports failure.
    /// </summary>
    bool InitializeAudio(VideoRecorder.AudioRecordingSource audioSource, string filePath)
    {
        if (audioSource == VideoRecorder.AudioRecordingSource.NoAudio)
            return false;

        if (audioSource == VideoRecorder.AudioRecordingSource.SceneAndMicrophone || audioSource == VideoRecorder.AudioRecordingSource.SceneOnly)
        {
            // add audio recorder to audiolistener
            if (GetComponent<AudioListener>() != null && GetComponent<AudioListener>().isActiveAndEnabled)
            {
                // The scene recorder goes on the same GameObject as an active AudioListener. This
                // object's listener is preferred; otherwise the first active one found in the
                // scene is used, and the rest are ignored.
                audioRecorder = gameObject.AddComponent<AndroidVideoRecordAudio>();
                audioRecorder.SetVideoRecorder(this);

                Logger.Log(this, "Added Audio Listener callback to " + audioRecorder.gameObject.name);
            }
            else
            {
                // find any audio listeners in the scene
                AudioListener[] audioListeners = Object.FindObjectsOfType<AudioListener>();
                foreach (var listener in audioListeners)
                {
                    if (listener.isActiveAndEnabled)
                    {
                        audioRecorder = listener.gameObject.AddComponent<AndroidVideoRecordAudio>();
                        audioRecorder.SetVideoRecorder(this);

                        Logger.Log(this, "Added Audio Listener callback to " + audioRecorder.gameObject.name);

                        break;
                    }
                }

            }

            if (audioRecorder != null)
            {
                if (audioSource == VideoRecorder.AudioRecordingSource.SceneAndMicrophone)
                {
                    // scene audio - lower volume to make microphone more prominent
                    audioRecorder.Init(filePath + "_scene.wav", 0.3f);
                }
                else
                {
                    // scene audio
                    audioRecorder.Init(filePath + "_scene.wav");
                }
            }
        }

        // if recording microphone audio OR scene and microphone audio then add audio recorded for microphone
        if (audioSource == VideoRecorder.AudioRecordingSource.SceneAndMicrophone || audioSource == VideoRecorder.AudioRecordingSource.MicrophoneOnly)
        {

            // micAudio is static, so every recorder instance shares one microphone source. A new
            // GameObject is created only when the previous AudioSource is gone.
            if (micAudio == null)
            {
                GameObject tmp = new GameObject("Microphone Source");
                micAudio = tmp.AddComponent<AudioSource>();
                micAudio.loop = true;
            }

            // create and initialize a new microphone audio component on the audio source game object
            micRecorder = micAudio.gameObject.AddComponent<AndroidVideoRecordAudio>();
            micRecorder.SetVideoRecorder(this);
            Logger.Log(this, "Added Microphone Listener callback to " + micRecorder.gameObject.name);

            // start recording
            micAudio.clip = Microphone.Start(null, true, 100, AudioSettings.outputSampleRate);

            // wait until we start recording
            while (Microphone.GetPosition(null) <= 0) { }

            // set audio output mixer group if this exists
            if (MicrophoneMixer != null)
            {
                micAudio.outputAudioMixerGroup = MicrophoneMixer;
            }

            if (micRecorder != null)
            {
                // The mic recorder is attached before Play so that it is in place when the clip
                // starts.
                micRecorder.Init(filePath + "_mic.wav", 0.0f);
            }

            // play the audio clip
            micAudio.Play();

            // mute all other audio sources if this is mic only
            if (audioSource == VideoRecorder.AudioRecordingSource.MicrophoneOnly)
            {
                // Every source is muted, including micAudio itself, which is why micAudio is
                // unmuted afterwards. StopAudio later unmutes every AudioSource in the scene, not
                // only the ones muted here.
                AudioSource[] allAudioSources = Object.FindObjectsOfType<AudioSource>();
                foreach (var src in allAudioSources)
                {
                    src.mute = true;
                }

                if (micAudio != null)
                {
                    micAudio.mute = false;
                }
            }
        }

        return true;
    }

    void StopAudio()
    {
        // set sound to play through game again if this has been muted
        if (micAudio != null)
        {
            Microphone.End(Microphone.devices[0]);
            micAudio.Stop();
            // Only the AudioSource component is destroyed. Once destroyed, the static reference
            // compares equal to null, so the next microphone recording creates a new source
            // object.
            Destroy(micAudio);
        }

        AudioSource[] allAudioSources = Object.FindObjectsOfType<AudioSource>();
        foreach (var src in allAudioSources)
        {
            src.mute = false;
        }
    }

    /// <summary>
    /// Method called by SendMessage from Java - to handle callback from using request permission function
    /// </summary>
    /// <param name="value">A string representing whether the request was granted or denied.</param>
    public void ExternalStoragePermissionCallback(string value)
    {
        // bool.Parse accepts only "True" or "False", in any case, and throws on anything else sent
        // from Java.
        if (bool.Parse(value) == true)
        {
            // Retrying with the saved arguments re-runs both permission checks in order. A missing
            // microphone permission can therefore still trigger a second request.
            StartRecordingInternal(lastAudioSource, lastScreenCaptureWatermarkMaterial);
        }
        else
        {
            Toast.Instance.AddMessage(Localization.Get("VideoRecording.ExternalStoragePermission", true), 5f);
        }
    }

    public void MicrophonePermissionCallback(string value)
    {
        if (bool.Parse(value) == true)
        {
            StartRecordingInternal(lastAudioSource, lastScreenCaptureWatermarkMaterial);
        }
        else
        {
            Toast.Instance.AddMessage(Localization.Get("VideoRecording.MicrophonePermissionAndroid", true), 5f);
        }
    }
    
    /// <summary>
    /// Order is storage permission, then microphone permission, then capture setup. Each permission
    /// request returns early, and its callback re-enters here with the saved source and material.
    /// </summary>
    protected override void StartRecordingInternal(VideoRecorder.AudioRecordingSource audioSource, Material ScreenCaptureWatermarkMaterial)
    {
        // we need to check if we have permission to write to external storage
        if (!QuiverHelperFunctions.CheckWriteExternalStoragePermission())
        {
            Logger.Log(this, "Write External Storage Permission not enabled - requesting...");
            lastAudioSource = audioSource;
            lastScreenCaptureWatermarkMaterial = ScreenCaptureWatermarkMaterial;
            QuiverHelperFunctions.RequestExternalStoragePermissionWithCallback(this.gameObject, "ExternalStoragePermissionCallback");
            return;
        }


        // check if we have mic permission OR have record audio and we are recording microphone input
        if (audioSource == VideoRecorder.AudioRecordingSource.MicrophoneOnly || audioSource == VideoRecorder.AudioRecordingSource.SceneAndMicrophone)
        {
            if (!QuiverHelperFunctions.CheckMicrophonePermission())
            {
                Logger.LogWarning(this, "Record Audio Permission not enabled - requesting...");
                lastAudioSource = audioSource;
                lastScreenCaptureWatermarkMaterial = ScreenCaptureWatermarkMaterial;
                QuiverHelperFunctions.RequestMicrophonePermissionWithCallback(this.gameObject, "MicrophonePermissionCallback");
                return;
            }
        }

        if (this.AndroidVideoCapture == null)
        {
            Logger.LogError(this, "Android Video Capture not initialized");
            return;
        }

        Logger.Log(this, "Starting recording Android");

        // The size, frame rate and bit rate must be set in Java before startCapturing is called.
        if (this.AndroidVideoCapture.Call<bool>("initCapturing", new System.Object[] {
            vidWidth,
            vidHeight,
            videoFrameRate,
            videoBitRate
        }) == false)
        {
            Logger.LogError(this, "Could not initialize capture");
            return;
        }

        string localFolder = Path.Combine(Application.persistentDataPath, "RecordedVideos");
        if (!Directory.Exists(localFolder)) { Directory.CreateDirectory(localFolder); }

        // Audio files are named from the local folder and videoName. A videoName of "clip" gives
        // RecordedVideos/clip_scene.wav and RecordedVideos/clip_mic.wav.
        recordingAudio = InitializeAudio(audioSource, Path.Combine(localFolder, videoName));

        // if we are recording audio then we will have to mix the temp video file and audio file together
        // to avoid exposing half finished work on the gallery, we save to a more private folder until everything is done
        var finalRecordingFolder =
                    Path.Combine(QuiverHelperFunctions.GetDCIMPath(), Application.productName);
                    
        if (!Directory.Exists(finalRecordingFolder)) { Directory.CreateDirectory(finalRecordingFolder); }
        finalVideoFilename = Path.Combine(finalRecordingFolder, videoName + ".mp4");
        
        tmpVideoFilename = Path.Combine(localFolder, videoName + "_vtmp.mp4");
        
        // With audio, frames go to the private temporary file and the muxer later writes the
        // gallery file. Without audio, frames go straight to the gallery file.
        if (this.AndroidVideoCapture.Call<bool>("startCapturing", new System.Object[] {
            recordingAudio ? tmpVideoFilename : finalVideoFilename
        }) == false)
        {
            Logger.LogError(this, "Could not start recording");
            return;
        }

        if (ScreenCaptureWatermarkMaterial != null)
        {
            // reference scale - when rendering at height 2500px
            float refScale = 2500f;
            // The watermark is sized relative to a 2500px-high frame. A 1250px-high video gives a
            // scale of 0.5.
            ScreenCaptureWatermarkMaterial.SetFloat("_WatermarkScale", vidHeight / refScale);

            ScreenCaptureWatermarkMaterial.SetFloat("_RenderTextureWidth", vidWidth);
            ScreenCaptureWatermarkMaterial.SetFloat("_RenderTextureHeight", vidHeight);
        }


        // The material may be null here; it is passed on unchanged.
        _camera.SetImageEffectMaterial(ScreenCaptureWatermarkMaterial);
        _camera.StartRecording(vidWidth, vidHeight, videoFrameRate);

        // set recording toggle to on - NOTE THAT ISRECORDING BOOLEAN IS SET TRUE/FALSE BY VIDEORECORDER BASE CLASS
        this.isRecording = true;
    }

    /// <summary>
    /// Capture is stopped before the WAV headers are written, and both happen before the files are
    /// handed to MuxAudioVideo.
    /// </summary>
    protected override void StopRecordingInternal()
    {
        // set recording toggle to off
        this.isRecording = false;

        if (this.AndroidVideoCapture == null)
        {
            Logger.LogError(this, "Android Video Capture not initialized");
            videoRecordingCompletionHandler(false, string.Empty);
            return;
        }

        Toast.Instance.AddMessage(Localization.Get("Play.VideoSaving", true), 5f);

        if (this.AndroidVideoCapture.Call<bool>("stopCapturing") == false)
        {
            Logger.LogError(this, "Could not stop recording");
            videoRecordingCompletionHandler(false, string.Empty);
            return;
        }

        if (audioRecorder != null)
        {
            audioRecorder.WriteHeader();
        }

        if (micRecorder != null)
        {
            micRecorder.WriteHeader();
        }

        if (recordingAudio)
        {
            // add a callback - to get a callback from java when mux session complete
            if (this.AndroidVideoCapture.Call<bool>("AddMuxingCallback", new System.Object[] {
                this.name,
                "HandleSessionComplete",
                "HandleSessionError"
                }) == false)
            {
                Logger.LogError(this, "Could not add muxing callback");
                videoRecordingCompletionHandler(false, string.Empty);
                return;
            }

            System.Object[] args = null;

            // The scene track is mixed at 0.2 and the mic at 1.0. Rate, channel count and sample
            // size come from the scene recorder only, so both WAV files are expected to share that
            // format.
            if (audioRecorder != null && micRecorder != null)
            {
                args = new System.Object[] { tmpVideoFilename, audioRecorder.Filename, 0.2f, micRecorder.Filename, 1f, finalVideoFilename, AudioSettings.outputSampleRate, audioRecorder.NumberOfChannels, audioRecorder.bytesPerSample };
            }
            else if (audioRecorder != null && micRecorder == null)
            {
                args = new System.Object[] { tmpVideoFilename, audioRecorder.Filename, finalVideoFilename, AudioSettings.outputSampleRate, audioRecorder.NumberOfChannels, audioRecorder.bytesPerSample };
            }
            else if (audioRecorder == null && micRecorder != null)
            {
                args = new System.Object[] { tmpVideoFilename, micRecorder.Filename, finalVideoFilename, AudioSettings.outputSampleRate, micRecorder.NumberOfChannels, micRecorder.bytesPerSample };
            }

            // A null args means no recorder was attached even though recordingAudio was true; this
            // counts as a mux failure.
            if (args == null || this.AndroidVideoCapture.Call<bool>("MuxAudioVideo", args) == false)
            {
                Logger.LogError(this, "Could not Mux audio and Video");
                videoRecordingCompletionHandler(false, string.Empty);
                return;
            }
        }
        else
        {
            // no need to do muxing if we are not recording audio - just handle as if completed successfully
            this.HandleSessionComplete();
        }

        // remove volume setting on any sounds playing
        StopAudio();

        // stop camera rendering
        _camera.StopRecording();
    }

    /// <summary>
    /// Called when we have successfully mixed the temporary video file with the audio files, the files available to us at this point are:
    ///     - Temporary Video File (Folder: Application.persistentDataPath/RecordedVideos, Filename: tmpVideoFilename)
    ///     - Completed Video File (Folder: DCIM/Application.productName, Filename: finalVideoFilename)
    /// </summary>
    public void HandleSessionComplete()
    {
        // delete temp video file and audio file
        if (recordingAudio && this.AndroidVideoCapture != null)
        {
            if (this.AndroidVideoCapture.Call<bool>("DeleteFile", new System.Object[] { tmpVideoFilename }) == false)
            {
                Logger.LogWarning(this, "Could not delete temporary video file");
            }

            if (micRecorder != null && this.AndroidVideoCapture.Call<bool>("DeleteFile", new System.Object[] { micRecorder.Filename }) == false)
            {
                Logger.LogWarning(this, "Could not delete microphone audio file");
            }

            if (audioRecorder != null && this.AndroidVideoCapture.Call<bool>("DeleteFile", new System.Object[] { audioRecorder.Filename }) == false)
            {
                Logger.LogWarning(this, "Could not delete scene audio file");
            }
        }

        if (audioRecorder != null)
        {
            audioRecorder.DeleteTemporaryFiles();
            Destroy(audioRecorder);
        }

        if (micRecorder != null)
        {
            micRecorder.DeleteTemporaryFiles();
            Destroy(micRecorder);
        }

        Logger.Log(this, "Video recording successfully completed");
        // Success always reports the gallery path, never the temporary one.
        videoRecordingCompletionHandler(true, finalVideoFilename);
    }

    /// <summary>
    /// Called when we have some error mixing the temporary video file with the audio file
    /// </summary>
    /// <param name="error">The error as a string</param>
    public void HandleSessionError(string error)
    {
        // delete temp video file and audio file
        if (recordingAudio && this.AndroidVideoCapture != null)
        {
            if (this.AndroidVideoCapture.Call<bool>("DeleteFile", new System.Object[] { tmpVideoFilename }) == false)
            {
                Logger.LogWarning(this, "Could not delete temporary video file");
            }

            if (micRecorder != null && this.AndroidVideoCapture.Call<bool>("DeleteFile", new System.Object[] { micRecorder.Filename }) == false)
            {
                Logger.LogWarning(this, "Could not delete microphone audio file");
            }

            if (audioRecorder != null && this.AndroidVideoCapture.Call<bool>("DeleteFile", new System.Object[] { audioRecorder.Filename }) == false)
            {
                Logger.LogWarning(this, "Could not delete scene audio file");
            }

            // also delete the final video file as it'll be corrupted
            if (this.AndroidVideoCapture.Call<bool>("DeleteFile", new System.Object[] { finalVideoFilename }) == false)
            {
                Logger.LogWarning(this, "Could not delete corrupted video file");
            }
        }

        if (audioRecorder != null)
        {
            audioRecorder.DeleteTemporaryFiles();
            Destroy(audioRecorder);
        }

        if (micRecorder != null)
        {
            micRecorder.DeleteTemporaryFiles();
            Destroy(micRecorder);
        }

        Logger.LogError(this, "Video recording failed: " + error);
        videoRecordingCompletionHandler(false, string.Empty);
    }
}
