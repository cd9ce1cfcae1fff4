using UnityEngine;
using Vuforia;

/// <summary>
/// The camera frames for the page capture: registers the frame format with Vuforia, grabs the
/// current frame as PixelData and maps viewport points into it. AdjustPoint reads only values
/// cached on the main thread by RefreshFormat, so the capture's worker threads may call it.
/// </summary>
public class VideoFrameAccess : MonoBehaviour
{
	// Colour frames are asked for first; a camera that cannot give them falls back to grey.
	public Image.PIXEL_FORMAT pixelFormat = Image.PIXEL_FORMAT.RGB888;

	// Viewport to camera image (0..1 on each axis): where the video background lies on the screen.
	private Vector2 bgScale = Vector2.one;
	private Vector2 bgOffset = Vector2.zero;
	// PixelData.CopyImage turns RGB888 frames a quarter turn (see PixelData), so points are turned to match.
	private bool quarterTurned;

	public void RegisterFormat()
	{
		if (!CameraDevice.Instance.SetFrameFormat(pixelFormat, true) && pixelFormat != Image.PIXEL_FORMAT.GRAYSCALE)
		{
			Logger.LogWarning(this, "Could not register frame format " + pixelFormat + ", using GRAYSCALE");
			pixelFormat = Image.PIXEL_FORMAT.GRAYSCALE;
			CameraDevice.Instance.SetFrameFormat(pixelFormat, true);
		}
		Logger.Log(this, "Registered frame format " + pixelFormat);
		RefreshFormat();
	}

	/// <summary>
	/// Reads where the video background lies on the screen. The background shows the image part of
	/// the padded video texture, scaled to config.size around the screen centre (offset by
	/// config.position); when no size is given it is the image scaled to cover the screen.
	/// </summary>
	public void RefreshFormat()
	{
		VuforiaRenderer.VideoBGCfgData config = VuforiaRenderer.Instance.GetVideoBackgroundConfig();
		VuforiaRenderer.VideoTextureInfo info = VuforiaRenderer.Instance.GetVideoTextureInfo();
		float sw = Screen.width;
		float sh = Screen.height;
		float bw = config.size.x;
		float bh = config.size.y;

		if ((bw <= 0 || bh <= 0) && info.imageSize.x > 0 && info.imageSize.y > 0)
		{
			float cover = Mathf.Max(sw / info.imageSize.x, sh / info.imageSize.y);
			bw = info.imageSize.x * cover;
			bh = info.imageSize.y * cover;
		}
		if (bw <= 0 || bh <= 0 || sw <= 0 || sh <= 0)
		{
			bgScale = Vector2.one;
			bgOffset = Vector2.zero;
			return;
		}

		float left = (sw - bw) / 2 + config.position.x;
		float bottom = (sh - bh) / 2 + config.position.y;
		bgScale = new Vector2(sw / bw, sh / bh);
		bgOffset = new Vector2(-left / bw, -bottom / bh);
	}

	public void TriggerAutoFocus()
	{
		if (!CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO))
		{
			Logger.Log(this, "Could not trigger auto focus");
		}
	}

	/// <summary>
	/// The current camera frame; not Valid when the camera gives none in the registered format.
	/// </summary>
	public PixelData GrabPixelData()
	{
		PixelData data = new PixelData();
		Image image = CameraDevice.Instance.GetCameraImage(pixelFormat);
		if (image == null)
		{
			Logger.LogError(this, "No camera image in format " + pixelFormat);
			return data;
		}

		RefreshFormat();
		quarterTurned = image.PixelFormat == Image.PIXEL_FORMAT.RGB888;
		data.CopyImage(image);
		return data;
	}

	/// <summary>
	/// Maps a viewport point to the same point of the last grabbed PixelData, as 0..1 of its width
	/// and height, clamped to the image. z is kept.
	/// </summary>
	public Vector3 AdjustPoint(Vector3 vp)
	{
		float u = Mathf.Clamp01(vp.x * bgScale.x + bgOffset.x);
		float v = Mathf.Clamp01(vp.y * bgScale.y + bgOffset.y);

		// CopyImage puts image column c at row (image width - 1 - c) and image row r (top row first)
		// at column (image height - 1 - r).
		if (quarterTurned)
		{
			return new Vector3(v, 1f - u, vp.z);
		}
		return new Vector3(u, v, vp.z);
	}
}
