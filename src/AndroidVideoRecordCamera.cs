using UnityEngine;
using System.IO;

/// <summary>
/// Copies each rendered camera frame into a texture and passes its native ID to the Android
/// encoder.
/// </summary>
public class AndroidVideoRecordCamera: MonoBehaviour {
	
	RenderTexture rt;
	Rect captureRect;

	bool isRecording;
	
	float startTime;
	float nextCaptureTime;
	
	float videoFrameRate = 30f;
	
	Material ImageEffectMaterial;
	AndroidJavaObject androidVideoRecorder;
	
	public int videoFrameCount = 0;
	
	public float firstVideoFrameTime = 0f;

	public float mostRecentVideoFrameTime;

	public void Initialize(AndroidJavaObject _androidVideoRecorder) {
		androidVideoRecorder = _androidVideoRecorder;
	}
	
	public void StartRecording(int vidWidth, int vidHeight, float frameRate)
	{
		// 24-bit depth buffer; released in StopRecording, so StartRecording must come first.
		rt = new RenderTexture(vidWidth, vidHeight, 24);
		rt.Create();

		SetCaptureViewport();
		
		videoFrameRate = frameRate;
		startTime = Time.time;
		// nextCaptureTime and startTime are set here; this class does not throttle to
		// videoFrameRate.
		nextCaptureTime = 0f;
		
		isRecording = true;
		videoFrameCount = 0;
		firstVideoFrameTime = 0f;
	}
	
	public void StopRecording()
	{
		rt.Release();
		isRecording = false;
	}

	private void SetCaptureViewport() {
		// calculate size of camera rect
		Rect cameraRect = GetComponent<Camera>().rect;
		captureRect = new Rect();
		captureRect.x = cameraRect.x * rt.width;
		captureRect.y = cameraRect.y * rt.height;
		captureRect.width = cameraRect.width * rt.width;
		captureRect.height = cameraRect.height * rt.height;
	}

   //screen seizure script placed on camera calls this
	public void SetImageEffectMaterial(Material imageEffectMaterial)
	{
		ImageEffectMaterial = imageEffectMaterial;
	}
	
	void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		if (rt != null && isRecording)
		{
			// Zero marks "no frame yet", matching the audio side so the two start times can be
			// compared.
			if (firstVideoFrameTime == 0f) {
				firstVideoFrameTime = Time.realtimeSinceStartup;
			}
			mostRecentVideoFrameTime = Time.realtimeSinceStartup;

			// automatically handles the grabbing of the camera image and turning it into a texture etc
			//screen capture

				RenderTexture.active = rt;  //this screen capture
				
				GL.PushMatrix();
				GL.LoadPixelMatrix();

				GL.Viewport(captureRect);

				if (ImageEffectMaterial != null)  // send camera with rt in the background (glitching)
				{
					Graphics.Blit(src, rt, ImageEffectMaterial);  //camera render texture goes into pixel matrix, materiak drawn over top, rendered to target
				}
				else
				{
					Graphics.Blit(src, rt);
				}
				
				GL.PopMatrix();
				
				RenderTexture.active = null;

				// Send the video frame data to the native recorder
				if (androidVideoRecorder != null) {
					// The native side reads the texture by its GPU ID, so the blit into rt must
					// finish before this call.
					if (!androidVideoRecorder.Call<bool>("captureFrame", rt.GetNativeTextureID())) {
						Logger.LogError (this, "Could not capture video frame");
					}
				}
				
				videoFrameCount ++;
		}
	
		// The frame is always passed to the screen, recording or not.
		Graphics.Blit(src, dest);
	}
}
