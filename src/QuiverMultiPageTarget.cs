/*
 * Manages the capture of one face of a multi-sided AR page. Each frame it decides whether the face
 * is tracked, facing the camera and fully on screen, and waits until that has held for a delay. It
 * then either asks the page to grab this side or sets up a shader capture that finishes in
 * ShaderCallback. GrabTexture turns the shared pixel buffer into ExtractedTexture, and
 * SetMaterialTexture applies it to the face's materials. Initialize must run first to set the
 * page, side, local corners and camera. The in-progress flag lives on the page, and a colored cue
 * object shows the capture status.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

[System.Serializable]
public class QuiverMultiPageTarget 
{
	/// <summary>
	/// Set only by Initialize; it picks the corner layout, the cue placement and which info slot
	/// UpdateMaterialFromScenePageInfo reads.
	/// </summary>
	public ColARMultiPage.enumSides side { get; private set; }

	public List<Material> materialsToTexture;

	/// <summary>
	/// Owner page, null until Initialize; it supplies TargetSize, the transform, tracking state and
	/// the generating flag.
	/// </summary>
	ColARMultiPage page;

	/// <summary>
	/// Read only by CreateCaptureCue; turning it off means no cue object is made.
	/// </summary>
	public bool ShowCaptureCue = true;

	public Texture2D ExtractedTexture { get; private set; }
	/// <summary>
	/// Side length in pixels of the square capture; 0 until the first grab or shader callback.
	/// </summary>
	int extractedTextureSize = 0;
	/// <summary>
	/// Static, so one pixel buffer is shared by every target. It is reallocated only when the
	/// required size changes, and ShaderCallback may replace it.
	/// </summary>
	static Color32[] extractedPixels = null;

	public bool Generated { get; private set; }
	/// <summary>
	/// OK state from the previous Update, compared with OKThisUpdate to catch the moment the view
	/// becomes acceptable.
	/// </summary>
	bool okToGenerate = false;

	/// <summary>
	/// True when the page is tracked and this face passed the view checks in the latest Update.
	/// </summary>
	public bool OKThisUpdate { get; private set; }



	/// <summary>
	/// The state lives on the page, so targets on the same page share it; with no page it reads
	/// false and writes are dropped.
	/// </summary>
	bool generating {
		get { return (page != null) ? page.generating : false; }
		set { if (page != null) page.generating = value; }
	}

	/// <summary>
	/// Fraction from 0 to 1 of GenerationDelay that the view has stayed OK; capture starts only
	/// once it equals 1.
	/// </summary>
	float generationWaitProgress = 0f;

	/// <summary>
	/// Four face corners in page-local space; their order fixes how the face maps onto the output
	/// UV square.
	/// </summary>
	Vector3[] cornerPositions = new Vector3[4];
	Camera arCam;

	/// <summary>
	/// Seconds of continuous OK view, in real time, before a capture starts.
	/// </summary>
	static readonly float GenerationDelay = 1f;

	// extraction measurement
	long timeForPixelData;
	long timeForColoringExtraction;
	long timeForSetPixels;
	long timeForTextureApply;

	public GameObject captureCueGameObject { get; set; }



	/// <summary>
	/// Must run before the other methods, because the corner setup reads page.TargetSize and the
	/// camera comes from the manager singleton. It sets _BlendValue to 1 on every non-null
	/// material; SetMaterialTexture later drops it to 0.
	/// </summary>
	public void Initialize(ColARMultiPage _page, ColARMultiPage.enumSides _side)
	{
		page = _page;
		side = _side;

		InitLocalTargetCornerPositions();

		arCam = ColARManager.Instance.ARCamera;

		foreach (Material mat in this.materialsToTexture)
		{
			if (mat != null)
			{
				mat.SetFloat("_BlendValue", 1.0f);
			}
		}
	}



	/// <summary>
	/// Builds a cue just outside this face. The two axes span the face plus 0.02 and are divided by
	/// the page's x scale, while the offset pushes the cue 0.01 beyond the face.
	/// </summary>
	public void CreateCaptureCue(Transform root)
	{
		if (ShowCaptureCue == false) return;

		float pageScale;
		Vector3 cuePlaneX = Vector3.right, cuePlaneY = Vector3.up;
		Vector3 offset = Vector3.zero;

		switch (this.side)
		{
			case ColARMultiPage.enumSides.Front:
				pageScale = page.transform.localScale.x;
				// Example: TargetSize.x 0.2 with page scale 2 gives an x axis of (0.22,0,0)/2 =
				// (0.11,0,0).
				cuePlaneX = new Vector3(page.TargetSize.x + 0.02f, 0f, 0f) / pageScale;
				cuePlaneY = new Vector3(0f, 0f, page.TargetSize.y + 0.02f) / pageScale;
				offset = new Vector3(0f, (page.TargetSize.z / 2f) + 0.01f, 0f);
				break;

			case ColARMultiPage.enumSides.Back:
				pageScale = page.transform.localScale.x;
				// Back, Right and Top negate the first axis, reversing the cue's orientation
				// relative to the opposite face.
				cuePlaneX = new Vector3(-page.TargetSize.x - 0.02f, 0f, 0f) / pageScale;
				cuePlaneY = new Vector3(0f, 0f, page.TargetSize.y + 0.02f) / pageScale;
				offset = new Vector3(0f, (-page.TargetSize.z / 2f) - 0.01f, 0f);
				break;

			case ColARMultiPage.enumSides.Left:
				pageScale = page.transform.localScale.x;
				cuePlaneX = new Vector3(0f, page.TargetSize.z + 0.02f, 0f) / pageScale;
				cuePlaneY = new Vector3(0f, 0f, page.TargetSize.y + 0.02f) / pageScale;
				offset = new Vector3(-page.TargetSize.x / 2f - 0.01f, 0f, 0f);
				break;

			case ColARMultiPage.enumSides.Right:
				pageScale = page.transform.localScale.x;
				cuePlaneX = new Vector3(0f, -page.TargetSize.z - 0.02f, 0f) / pageScale;
				cuePlaneY = new Vector3(0f, 0f, page.TargetSize.y + 0.02f) / pageScale;
				offset = new Vector3(page.TargetSize.x / 2f + 0.01f, 0f, 0f);
				break;

			case ColARMultiPage.enumSides.Top:
				pageScale = page.transform.localScale.x;
				cuePlaneX = new Vector3(-page.TargetSize.x - 0.02f, 0f, 0f) / pageScale;
				cuePlaneY = new Vector3(0f, page.TargetSize.z + 0.02f, 0f) / pageScale;
				offset = new Vector3(0f, 0f, page.TargetSize.y / 2f + 0.01f);
				break;

			case ColARMultiPage.enumSides.Bottom:
				pageScale = page.transform.localScale.x;
				cuePlaneX = new Vector3(page.TargetSize.x + 0.02f, 0f, 0f) / pageScale;
				cuePlaneY = new Vector3(0f, page.TargetSize.z + 0.02f, 0f) / pageScale;
				offset = new Vector3(0f, 0f, (-page.TargetSize.y / 2f) - 0.01f);
				break;
		}

		// The object is kept so that SetCueStatus and SetCueVisible can recolor and show it; both
		// skip it while it is null.
		captureCueGameObject = Utility.CreateCaptureCue("Capture Cue [" + this.side + "]", cuePlaneX, cuePlaneY, offset, root);
	}



	/// <summary>
	/// Fills cornerPositions from half extents, with each side fixing one coordinate at plus or
	/// minus half size: z for Bottom/Top, x for Left/Right and y for Front/Back. Example:
	/// TargetSize (0.2,0.1,0.3) gives hx 0.1, hy 0.05 and hz 0.15, so Front corner 0 is
	/// (-0.1,0.05,-0.15).
	/// </summary>
	void InitLocalTargetCornerPositions()
	{
		float hx = page.TargetSize.x / 2.0f;
		float hy = page.TargetSize.y / 2.0f;
		float hz = page.TargetSize.z / 2.0f;
		switch (this.side)
		{
			case ColARMultiPage.enumSides.Bottom:
				cornerPositions[0] = new Vector3(-hx, -hy, -hz);
				cornerPositions[1] = new Vector3(+hx, -hy, -hz);
				cornerPositions[2] = new Vector3(+hx, +hy, -hz);
				cornerPositions[3] = new Vector3(-hx, +hy, -hz);
				break;
			case ColARMultiPage.enumSides.Top:
				cornerPositions[0] = new Vector3(+hx, -hy, +hz);
				cornerPositions[1] = new Vector3(-hx, -hy, +hz);
				cornerPositions[2] = new Vector3(-hx, +hy, +hz);
				cornerPositions[3] = new Vector3(+hx, +hy, +hz);
				break;
			case ColARMultiPage.enumSides.Left:
				cornerPositions[0] = new Vector3(-hx, -hy, -hz);
				cornerPositions[1] = new Vector3(-hx, +hy, -hz);
				cornerPositions[2] = new Vector3(-hx, +hy, +hz);
				cornerPositions[3] = new Vector3(-hx, -hy, +hz);
				break;
			case ColARMultiPage.enumSides.Right:
				cornerPositions[0] = new Vector3(+hx, +hy, -hz);
				cornerPositions[1] = new Vector3(+hx, -hy, -hz);
				cornerPositions[2] = new Vector3(+hx, -hy, +hz);
				cornerPositions[3] = new Vector3(+hx, +hy, +hz);
				break;
			case ColARMultiPage.enumSides.Front:
				cornerPositions[0] = new Vector3(-hx, +hy, -hz);
				cornerPositions[1] = new Vector3(+hx, +hy, -hz);
				cornerPositions[2] = new Vector3(+hx, +hy, +hz);
				cornerPositions[3] = new Vector3(-hx, +hy, +hz);
				break;
			case ColARMultiPage.enumSides.Back:
				cornerPositions[0] = new Vector3(+hx, -hy, -hz);
				cornerPositions[1] = new Vector3(-hx, -hy, -hz);
				cornerPositions[2] = new Vector3(-hx, -hy, +hz);
				cornerPositions[3] = new Vector3(+hx, -hy, +hz);
				break;
		}
	}



	/// <summary>
	/// Maps each local corner through the page transform into world space, then into AR camera
	/// viewport coordinates, where x and y from 0 to 1 are on screen and z is depth.
	/// </summary>
	Vector3[] GetTargetViewportPositions()
	{
		Vector3[] positions = new Vector3[4];
		for (int i = 0; i < 4; ++i)
		{
			positions[i] = arCam.WorldToViewportPoint(page.transform.TransformPoint(this.cornerPositions[i]));
		}

		return positions;
	}



	/// <summary>
	/// Reads the current camera frame in the manager's video pixel format and warps the face region
	/// into the shared square buffer using the viewport corners. It logs and returns false when no
	/// image is available.
	/// </summary>
	bool GrabTextureHomography(Stopwatch sw)
	{
		Vuforia.Image image = Vuforia.CameraDevice.Instance.GetCameraImage(ColARManager.Instance.VideoFrame.pixelFormat);

		if (image == null)
		{
			Logger.LogError(this, "Camera image is null in GrabTextureHomography");
			return false;
		}

		this.timeForPixelData = 0;
		sw.Start();

		// The size is derived from the frame dimensions; the buffer below is reused while that
		// size stays the same.
		this.extractedTextureSize = Utility.ChooseExtractedTextureSize(image.Width, image.Height);

		UnityEngine.Debug.Log("Extracted texture size: " + this.extractedTextureSize);

		if (extractedPixels == null || extractedPixels.Length != this.extractedTextureSize * this.extractedTextureSize)
		{
			extractedPixels = new Color32[this.extractedTextureSize * this.extractedTextureSize];
		}

		ViewportBasedHomographyBasedTextureExtraction.ExtractTexture(image, this.extractedTextureSize, ref extractedPixels, GetTargetViewportPositions(), arCam, false);

		sw.Stop();
		return true;
	}



	/// <summary>
	/// Fills ExtractedTexture from the pixel buffer and reports success through completionHandler.
	/// Only the Homography mode runs an extraction here; other modes go straight to the upload with
	/// the buffer as it stands.
	/// </summary>
	public void GrabTexture(System.Action<bool> completionHandler)
	{
		Stopwatch sw = new Stopwatch();

		AppSettings.ExtractionModes mode = AppSettings.Instance.ExtractionMode;
		switch (mode)
		{
			case AppSettings.ExtractionModes.Homography:
				// On failure the handler receives false and the texture is left untouched.
				if (!GrabTextureHomography(sw))
				{
					if (completionHandler != null)
					{
						generating = false;
						completionHandler(false);
					}
					return;
				}
				break;
		}

		this.timeForColoringExtraction = sw.ElapsedMilliseconds;

		// The texture is recreated only when it is missing or the capture size changes, so
		// repeated grabs at one size reuse it.
		if (ExtractedTexture == null || ExtractedTexture.width != extractedTextureSize || ExtractedTexture.height != extractedTextureSize)
		{
			ExtractedTexture = new Texture2D(extractedTextureSize, extractedTextureSize, TextureFormat.RGB24, false);
			ExtractedTexture.filterMode = FilterMode.Bilinear;
			ExtractedTexture.wrapMode = TextureWrapMode.Clamp;
		}

		sw.Reset();
		sw.Start();

		// SetPixels32 needs the buffer length to equal width times height; in Homography mode both
		// follow extractedTextureSize.
		this.ExtractedTexture.SetPixels32(extractedPixels);
		sw.Stop();
		this.timeForSetPixels = sw.ElapsedMilliseconds;
		sw.Reset();
		sw.Start();
		// Apply uploads the changed pixels to the GPU; without it the materials would show the old
		// data.
		this.ExtractedTexture.Apply();
		sw.Stop();
		this.timeForTextureApply = sw.ElapsedMilliseconds;

		Logger.Log(this, "Time for pixel data: " + this.timeForPixelData);
		Logger.Log(this, "Time for extraction: " + this.timeForColoringExtraction);
		Logger.Log(this, "Time for set pixels: " + this.timeForSetPixels);
		Logger.Log(this, "Time for texture apply: " + this.timeForTextureApply);

		// generating is cleared before the handler runs, so the handler sees the page as free.
		if (completionHandler != null)
		{
			generating = false;
			completionHandler(true);
		}
	}



	/// <summary>
	/// Runs once per subscription because it unsubscribes itself first. It copies the shader's
	/// render texture only when no ExtractedTexture exists, then marks the side generated, clears
	/// the page's generating flag and tells the page which side finished.
	/// </summary>
	public void ShaderCallback()
	{
		ColARManager.Instance.ShaderExtractor.callback -= ShaderCallback;
		if (this.ExtractedTexture == null)
		{
			this.ExtractedTexture = Utility.CopyRenderTexture(ColARManager.Instance.ShaderExtractor.Texture, TextureFormat.RGB24);
			this.extractedTextureSize = this.ExtractedTexture.width;
			// Refreshes the shared buffer and size from the copy, so later uploads match its
			// dimensions.
			extractedPixels = this.ExtractedTexture.GetPixels32();
			this.ExtractedTexture.Apply();
		}
		Generated = true;
		generating = false;
		page.ShaderCaptured(side);
	}



	/// <summary>
	/// Returns early when there is no list or texture; otherwise it sets mainTexture and drops
	/// _BlendValue to 0 on each non-null material.
	/// </summary>
	void SetMaterialTexture(Texture tex)
	{
		if (this.materialsToTexture == null) return;
		if (tex == null) return;

		UnityEngine.Debug.Log("Setting texture");
		foreach (Material mat in this.materialsToTexture)
		{
			if (mat != null)
			{
				UnityEngine.Debug.Log("Setting texture on " + mat.name + " on page " + page.PageCode);
				mat.mainTexture = tex;
				mat.SetFloat("_BlendValue", 0f);
			}
		}
	}



	/// <summary>
	/// Does nothing until a capture exists, because SetMaterialTexture skips a null texture.
	/// </summary>
	public void UseColoringTexture()
	{
		SetMaterialTexture(this.ExtractedTexture);
	}



	/// <summary>
	/// Two tests must pass. The face normal, the cross product of two edges from corner 0, must
	/// point along the camera's forward axis with a dot of at least 0.5. All four corners must also
	/// fall within the 0 to 1 viewport range in x and y.
	/// </summary>
	public bool isFacingCameraAndAllCornerPointsVisible()
	{
		Vector3 p0 = page.transform.TransformPoint(this.cornerPositions[0]);
		Vector3 p1 = page.transform.TransformPoint(this.cornerPositions[1]) - p0;
		Vector3 p2 = page.transform.TransformPoint(this.cornerPositions[2]) - p0;
		// The normal is not normalized: its length is the area of the parallelogram spanned by the
		// two edges, which scales the dot compared with 0.5. The corner winding decides which
		// direction counts as facing.
		Vector3 normal = Vector3.Cross(p1, p2);
		float dot = Vector3.Dot(normal, arCam.transform.TransformVector(Vector3.forward));
		if (dot < 0.5) return false;

		// Then verify all four corners are visible
		Vector3[] positions = GetTargetViewportPositions();
		for (int i = 0; i < 4; ++i)
		{
			if (positions[i].x < 0.0f || positions[i].y < 0.0f || positions[i].x > 1.0f || positions[i].y > 1.0f) return false;
		}

		return true;
	}



	/// <summary>
	/// Per-frame capture state machine. The caller keeps timeCaptureBecameOK and timeHasBeenOK
	/// between calls; this method stamps the first when the view turns OK and writes the elapsed OK
	/// time to the second. Capture runs only while the page is tracked, unlocked and content ready,
	/// and the update panel is hidden.
	/// </summary>
	public void Update(ref float timeCaptureBecameOK, ref float timeHasBeenOK)
	{
		if (!page.PageTracked)
		{
			// Losing tracking clears the previous OK state, so a new start time is stamped on the
			// next OK frame.
			okToGenerate = false;
			OKThisUpdate = false;
			SetCueVisible(false);
			return;
		}

		bool viewSettingsOK = false;

		// With no materials to texture the view is never judged OK, so such a side is never
		// captured.
		if (materialsToTexture.Count > 0)
		{
			viewSettingsOK = isFacingCameraAndAllCornerPointsVisible();
		}

		// Just for quick info to client:
		OKThisUpdate = page.PageTracked && viewSettingsOK;

		if (page.Unlocked && page.ContentReady && !UIController.Instance.UpdatePanelVisible)
		{
			// Only the change from not OK to OK stamps the start time; staying OK keeps the
			// original stamp.
			if (OKThisUpdate != okToGenerate)
			{
				if (OKThisUpdate)
				{
					timeCaptureBecameOK = Time.realtimeSinceStartup;
				}

				okToGenerate = OKThisUpdate;
			}

			if (okToGenerate)
			{
				if (!this.Generated && !this.generating)
				{
					// If we have reached so long after the 'OK' time...
					if (this.generationWaitProgress == 1.0f)
					{
						this.generating = true;

						// On the grab path Generated is set at once; on the shader path it is set
						// later in ShaderCallback.
						if (AppSettings.Instance.ExtractionUsesShader() == false)
						{
							page.DoGrab(this.side);
							Generated = true;
						}
						else
						{
							SetupTextureCaptureShader();
						}
					}

					timeHasBeenOK = Time.realtimeSinceStartup - timeCaptureBecameOK;
					this.generationWaitProgress = Mathf.Clamp01(timeHasBeenOK / GenerationDelay);
				}

				if (this.generating)
				{
					SetCueStatus(ColARTarget.CueStatus.Processing);
				}
				else
				{
					SetCueStatus(ColARTarget.CueStatus.AllSeen);
				}
			}
			else
			{
				SetCueStatus(ColARTarget.CueStatus.NotAllSeen);
			}

			// The cue stays shown, in the status color, until this side has a capture.
			SetCueVisible(!Generated);
		}
		else
		{
			SetCueVisible(false);
		}
	}



	/// <summary>
	/// Computes the homography from the output UV square to the face's corners in the video
	/// background texture, passes it and the background texture to the shader extractor, and starts
	/// a capture whose result arrives in ShaderCallback.
	/// </summary>
	public void SetupTextureCaptureShader()
	{
		Vuforia.VuforiaRenderer.VideoTextureInfo texInfo = Vuforia.VuforiaRenderer.Instance.GetVideoTextureInfo();

		// From the homography tests, what we need is a 2D point in the arCam texture -- which is really not the one we get here. This video texture that we get will work, but we need to *scale* that to the real texture
		// because it only includes a portion of the full image.
		Vector2[] bgCorners = ViewportBasedHomographyBasedTextureExtraction.getPageCornersInBackgroundTexture(new Rect(0, 0, texInfo.imageSize.x, texInfo.imageSize.y), GetTargetViewportPositions(), ColARManager.Instance.ARCamera, false);
		for (int i = 0; i < 4; ++i)
		{
			bgCorners[i].x /= texInfo.imageSize.x;	// normalize to 0-1 UV space
			bgCorners[i].y /= texInfo.imageSize.y;
		}

		// Now take UV space on actual texture and multiply by ratio to get fractional UV space in the actual background texture
		float xRatio = (float)texInfo.imageSize.x / texInfo.textureSize.x;
		float yRatio = (float)texInfo.imageSize.y / texInfo.textureSize.y;
		for (int i = 0; i < 4; ++i)
		{
			bgCorners[i].x *= xRatio;
			bgCorners[i].y *= yRatio;
		}

		// Corner i of the face maps to UV i here, so the order of cornerPositions sets the
		// orientation of the captured image.
		Vector2[] outputUVCorners = new Vector2[4];
		outputUVCorners[0] = new Vector2(0, 0);
		outputUVCorners[1] = new Vector2(1, 0);
		outputUVCorners[2] = new Vector2(1, 1);
		outputUVCorners[3] = new Vector2(0, 1);

		float[] homography = ViewportBasedHomographyBasedTextureExtraction.CalcHomography(outputUVCorners, bgCorners);

		// For some reason, I had to transpose the matrix...
		Matrix4x4 homographyMatrix = new Matrix4x4();
		// The 3×3 result fills the upper-left block; the fourth row and column stay zero.
		homographyMatrix.m00 = homography[0];
		homographyMatrix.m01 = homography[3];
		homographyMatrix.m02 = homography[6];
		homographyMatrix.m03 = 0;
		homographyMatrix.m10 = homography[1];
		homographyMatrix.m11 = homography[4];
		homographyMatrix.m12 = homography[7];
		homographyMatrix.m13 = 0;
		homographyMatrix.m20 = homography[2];
		homographyMatrix.m21 = homography[5];
		homographyMatrix.m22 = homography[8];
		homographyMatrix.m23 = 0;
		homographyMatrix.m30 = 0;
		homographyMatrix.m13 = 0;
		homographyMatrix.m23 = 0;
		homographyMatrix.m33 = 0;

		// copy homography matrix to render material
		ColARManager.Instance.ShaderExtractor.Material.SetMatrix("homography", homographyMatrix);

		/* capture the ar image by rendering it through the homography so that it ends up as flat as the page sits.
		 * copy the now flattened RenderTexture into a texture2d in order to use it as the color-by-numbers background
		 */
		if (Vuforia.VuforiaRenderer.Instance.IsVideoBackgroundInfoAvailable())
		{
			ColARManager.Instance.ShaderExtractor.Material.SetTexture("_MainTex", ColARManager.Instance.BackgroundPlane.GetComponent<Renderer>().material.mainTexture);
		}

		// The callback is added only for a side not yet generated, while Capture runs either way.
		if (this.Generated == false)
		{
			ColARManager.Instance.ShaderExtractor.callback += ShaderCallback;
		}
		ColARManager.Instance.ShaderExtractor.Capture();
	}



	/// <summary>
	/// Unknown statuses fall back to blue. Renderer.material gives the cue its own material
	/// instance, so recoloring does not change a shared material.
	/// </summary>
	private void SetCueStatus(ColARTarget.CueStatus status)
	{
		Color col = Color.blue;
		switch (status)
		{
			case ColARTarget.CueStatus.AllSeen: col = page.CueOKColor; break;
			case ColARTarget.CueStatus.NotAllSeen: col = page.CueNotOKColor; break;
			case ColARTarget.CueStatus.Processing: col = page.CueProcessingColor; break;
		}

		if (captureCueGameObject != null)
		{
			captureCueGameObject.GetComponent<Renderer>().material.color = col;
		}
	}



	/// <summary>
	/// Does nothing while no cue exists, for example when ShowCaptureCue was off.
	/// </summary>
	public void SetCueVisible(bool visible)
	{
		if (captureCueGameObject != null)
		{
			captureCueGameObject.SetActive(visible);
		}
	}



	// Allows one to throw away a texture and revert to gray so it'll be recreated.
	public void Forget()
	{
		// Resetting progress to 0 makes the next capture wait the full GenerationDelay again. The
		// materials keep their mainTexture, and only _BlendValue goes back to 1.
		this.Generated = false;
		this.generationWaitProgress = 0;
		this.generating = false;

		Object.Destroy(this.ExtractedTexture);
		this.ExtractedTexture = null;

		foreach (Material mat in this.materialsToTexture)
		{
			if (mat != null)
			{
				mat.SetFloat("_BlendValue", 1f);
			}
		}
	}



	/// <summary>
	/// Copies only the material list from the info slot matching this side, keeping the current
	/// list when that slot is null. The list reference is assigned, so both objects share one list
	/// afterwards.
	/// </summary>
	public void UpdateMaterialFromScenePageInfo(ColARMultiPageInfo cmpi)
	{
		switch (this.side)
		{
			case ColARMultiPage.enumSides.Top: if (cmpi.TopSide != null) this.materialsToTexture = cmpi.TopSide.materialsToTexture; break;
			case ColARMultiPage.enumSides.Bottom: if (cmpi.BottomSide != null) this.materialsToTexture = cmpi.BottomSide.materialsToTexture; break;
			case ColARMultiPage.enumSides.Left: if (cmpi.LeftSide != null) this.materialsToTexture = cmpi.LeftSide.materialsToTexture; break;
			case ColARMultiPage.enumSides.Right: if (cmpi.RightSide != null) this.materialsToTexture = cmpi.RightSide.materialsToTexture; break;
			case ColARMultiPage.enumSides.Front: if (cmpi.FrontSide != null) this.materialsToTexture = cmpi.FrontSide.materialsToTexture; break;
			case ColARMultiPage.enumSides.Back: if (cmpi.BackSide != null) this.materialsToTexture = cmpi.BackSide.materialsToTexture; break;
		}
	}
}
