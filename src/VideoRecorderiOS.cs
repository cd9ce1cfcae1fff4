using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Video recorder used when the build target is iOS - recording is not performed here
/// </summary>
public class VideoRecorderiOS : VideoRecorder
{
    /// <summary>
    /// Always reports successful initialisation and never records or sets isRecording.
    /// </summary>
    protected override bool InitializeVideoRecording()
    {
        return true;
    }

    protected override void StartRecordingInternal(VideoRecorder.AudioRecordingSource audioSource, Material ScreenCaptureWatermarkMaterial)
    {
    }

    protected override void StopRecordingInternal()
    {
    }
}
