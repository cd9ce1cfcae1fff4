/*
 * Captures one rendered camera frame as a Texture2D. CaptureScreenshot adds a new instance to the
 * camera's GameObject and Init prepares it. On the camera's next OnRenderImage the frame is
 * blitted into a temporary render texture and read back into a texture for the callback, and then
 * the component removes itself.
 */
using UnityEngine;

public class ScreenshotCapturer: MonoBehaviour {

	public delegate void ScreenshotCapturedCallback(Texture2D capturedTexture);

	private ScreenshotCapturer __this;
	private ScreenshotCapturedCallback callback;
	
	private int width;
	private int height;
	private Material imageEffectMaterial;

	Camera camera;
	public RenderTexture rt;
	Rect captureRect;

	/// <summary>
	/// Init is called right after AddComponent, so the fields are set before the camera's next
	/// OnRenderImage; the instance is passed in so it can later destroy itself.
	/// </summary>
	public static void CaptureScreenshot(Camera camera, int _width, int _height, Material _imageEffectMaterial, ScreenshotCapturedCallback _callback) {
		ScreenshotCapturer screenshotCapturer = camera.gameObject.AddComponent<ScreenshotCapturer>();
		screenshotCapturer.Init(screenshotCapturer, _width, _height, _imageEffectMaterial, _callback);
	}

	public void Init(ScreenshotCapturer _this, int _width, int _height, Material _imageEffectMaterial, ScreenshotCapturedCallback _callback) {
		camera = GetComponent<Camera>();
		__this = _this;
		width = _width;
		height = _height;
		imageEffectMaterial = _imageEffectMaterial;
		callback = _callback;

		rt = RenderTexture.GetTemporary(width, height);

		// calculate size of camera rect
		captureRect = new Rect();
		// Scales the camera's normalized viewport rect to pixels of rt, e.g. a rect width of 0.5
		// on a 720-wide texture gives 360.
		captureRect.x = camera.rect.x * rt.width;
		captureRect.y = camera.rect.y * rt.height;
		captureRect.width = camera.rect.width * rt.width;
		captureRect.height = camera.rect.height * rt.height;
	}

	void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		RenderTexture.active = rt;
		
		GL.PushMatrix();
		GL.LoadPixelMatrix();

		GL.Viewport(captureRect);

		if (imageEffectMaterial != null) {
			Graphics.Blit (src, rt, imageEffectMaterial);
		}
		else {
			Graphics.Blit(src, rt);
		}

		// ReadPixels reads from RenderTexture.active, so it has to run before active is reset to
		// null.
		Texture2D tmpTex = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
		tmpTex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
		tmpTex.Apply(false);
		GL.PopMatrix();
		
		RenderTexture.active = null;

		// The unmodified frame still goes to dest, so the on-screen image is unaffected by the
		// capture.
		Graphics.Blit(src, dest);

		callback(tmpTex);

		// The temporary texture is released only after the callback has received its copy.
		RenderTexture.ReleaseTemporary(rt);
		
		Destroy(__this);
	}
}
