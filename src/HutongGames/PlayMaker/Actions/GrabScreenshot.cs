/*
 * Captures a screenshot, optionally watermarked, into Texture variables through
 * ScreenshotCapturer. OnEnter picks a camera, configures the watermark material, caps the capture
 * size and starts the capture. ScreenshotCaptured is the callback that stores the result and
 * finishes the action, so the state stays active until the capture reports back.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Other)]
	[Tooltip ("Grabs a Screenshot and stores it in a Texture2D")]
	public class GrabScreenshot : FsmStateAction {
		[UIHint (UIHint.Variable)]
		public FsmTexture ScreenshotTexture;

		[UIHint (UIHint.Variable)]
		[ObjectType(typeof(Texture2D))]
		public FsmObject ScreenshotTextureObj;

		public FsmBool IncludeUI;
		public FsmMaterial WatermarkMaterial;

		public FsmFloat CaptureSizeWhereWatermarkIsScale1;
		
		public override void Reset() {
			ScreenshotTexture = null;
			ScreenshotTextureObj = null;
			IncludeUI = null;
			WatermarkMaterial = null;
			CaptureSizeWhereWatermarkIsScale1 = 2500;
		}

		public override void OnEnter() {		
            // Camera priority is the UICamera's Camera when IncludeUI is true, then the
            // StudioManager main camera, then the ColARManager AR camera; if none is found, no
            // capture starts.
            Camera ptrCamera = null;
			if (IncludeUI.Value) {
				UICamera cam = GameObject.FindObjectOfType<UICamera> ();
				if (cam != null) {
					ptrCamera = cam.GetComponent<Camera> ();
				}
			}

			if (ptrCamera == null && StudioManager.Instance != null) {
				ptrCamera = StudioManager.Instance.MainCamera;
			}

			if (ptrCamera == null && ColARManager.Instance != null) {
				ptrCamera = ColARManager.Instance.ARCamera;		
			}

			if (ptrCamera != null) {
				if (WatermarkMaterial.Value != null) {
					if (!WatermarkMaterial.IsNone) {											
						// Screen.height is divided by a float reference size; with the default
						// 2500, a 1250-pixel-high screen gives a scale of 0.5.
						WatermarkMaterial.Value.SetFloat ("_WatermarkScale", Screen.height / CaptureSizeWhereWatermarkIsScale1.Value);
						WatermarkMaterial.Value.SetFloat ("_RenderTextureWidth", (float)Screen.width);
						WatermarkMaterial.Value.SetFloat ("_RenderTextureHeight", (float)Screen.height);
					}
				}

				// For example, a 1920x1080 screen is captured at 1280x720, while a square screen
				// keeps its full size because neither branch matches.
				int width = Screen.width;
				int height = Screen.height;

				// if screenshot is too big, use aspect ratio so that the longest side is 1280 pixels, otherwise memory starts running out
				if (Screen.width > Screen.height && Screen.width > 1280) {
					width = 1280;
					height = (int) (1280.0f * (float) Screen.height / (float) Screen.width);
				} else if (Screen.height > Screen.width && Screen.height > 1280) {
					height = 1280;
					width = (int) (1280.0f * (float) Screen.width / (float) Screen.height);
				}

				ScreenshotCapturer.CaptureScreenshot (ptrCamera, width, height, WatermarkMaterial.Value, new ScreenshotCapturer.ScreenshotCapturedCallback (ScreenshotCaptured));				
			}
		}

		public void ScreenshotCaptured(Texture tex) {			
			if (ScreenshotTexture != null) {
				ScreenshotTexture.Value = tex;
			}

			if (ScreenshotTextureObj != null) {
				ScreenshotTextureObj.Value = tex;
			}

			Finish ();
		}
	}
}
