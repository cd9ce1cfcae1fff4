using System;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

/// <summary>
/// This script will be used when the build target is not android or iOS!
/// </summary>
public class VideoRecorderNull : VideoRecorder
{
    protected override bool InitializeVideoRecording()
    {
        // just return true
        return true;
    }

    /// <summary>
    /// Only flips isRecording so that callers behave as if a recording were running.
    /// </summary>
    protected override void StartRecordingInternal(VideoRecorder.AudioRecordingSource audioSource, Material ScreenCaptureWatermarkMaterial)
    {
        // set recording toggle to on - NOTE THAT ISRECORDING BOOLEAN IS SET TRUE/FALSE BY VIDEORECORDER BASE CLASS
        this.isRecording = true;
    }

    protected override void StopRecordingInternal()
    {
        Toast.Instance.AddMessage(Localization.Get("Play.VideoSaving", true), 5f);

        // set recording toggle to off - NOTE THAT ISRECORDING BOOLEAN IS SET TRUE/FALSE BY VIDEORECORDER BASE CLASS
        this.isRecording = false;

        // Always reports success with a fixed desktop path; no file is created here.
        videoRecordingCompletionHandler(true, "/Users/sampleuser/Desktop/SampleVideo_ios.mp4");
    }
}
