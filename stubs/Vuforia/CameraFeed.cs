// Stand-in for what Vuforia's device camera sees and tracks: the host names the picture and the page in it.
//
// Host-facing API (namespace Vuforia.StandIn, class CameraFeed):
//   Show(imageFile, pageCode)  the camera now sees the image file (PNG/JPG) as its whole frame, with the target named
//                              pageCode lying flat in the middle of the view, filling it but for a 10% margin on the
//                              tighter side (less only if the camera would sit inside its near clip plane); fill, when
//                              given, is the part of the view it fills instead (above 1 its edges lie outside). A pageCode
//                              naming a part of a multi target ("box01.Left") tracks that target, seen square-on from that
//                              part's side. While Vuforia
//                              runs (initialized, VuforiaBehaviour enabled, camera started, object tracker started, data
//                              set active) that target reports TRACKED and the AR camera is posed above it each frame
//                              (world-centre mode FIRST_TARGET: the target stays put, the camera rig moves).
//   None()                     the camera sees no page: a blank frame of the last size; the target reports NOT_FOUND.
//   InitError                  set before boot: InitVuforia fails with that code (INIT_SUCCESS, the default, succeeds).
//   TorchSupported             whether the back camera has a torch (default true; the front camera never has one).
//   Reset()                    forget all Vuforia state (call with Engine.Reset between runs in one process).
//   Read back: PageCode.
// GetCameraImage returns the frame's pixels, top row first, in a format registered with SetFrameFormat; the AR camera's
// Render shows the frame through Camera.StandInBackground, and BackgroundPlaneBehaviour's material gets it as mainTexture.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.StandIn;

namespace Vuforia.StandIn
{
	public static class CameraFeed
	{
		public static VuforiaUnity.InitError InitError = VuforiaUnity.InitError.INIT_SUCCESS;
		public static bool TorchSupported = true;
		public static string PageCode { get; private set; }
		static float fill = 0.8f;
		internal static Texture2D Frame;
		static Color32[] framePixels;
		static readonly Dictionary<Image.PIXEL_FORMAT, Image> images = new Dictionary<Image.PIXEL_FORMAT, Image>();
		static Func<Camera, Texture> otherBackground;
		static int screenW, screenH;

		[ModuleInitializer]
		internal static void Hook()
		{
			Engine.BeforeUpdate += Track;
			otherBackground = Camera.StandInBackground;
			Camera.StandInBackground = cam => IsARCamera(cam) && CameraDevice.Instance.IsActive() ? Frame : otherBackground?.Invoke(cam);
			None();
		}

		public static void Show(string imageFile, string pageCode, float fill = 0.8f)
		{
			CameraFeed.fill = fill;
			var tex = new Texture2D(2, 2);
			if (!tex.LoadImage(File.ReadAllBytes(imageFile)))
				throw new InvalidDataException("Not an image: " + imageFile);
			SetFrame(tex);
			PageCode = pageCode;
		}

		public static void None()
		{
			var tex = new Texture2D(Frame != null ? Frame.width : 640, Frame != null ? Frame.height : 480, TextureFormat.RGB24, false);
			tex.SetPixels32(Enumerable.Repeat(new Color32(128, 128, 128, 255), tex.width * tex.height).ToArray());
			SetFrame(tex);
			PageCode = null;
		}

		public static void Reset()
		{
			VuforiaRuntime.Instance = new VuforiaRuntime();
			VuforiaARController.Instance = new VuforiaARController();
			VuforiaRenderer.Instance = new VuforiaRenderer();
			CameraDevice.Instance = new CameraDevice();
			TrackerManager.Instance = new TrackerManager();
			InitError = VuforiaUnity.InitError.INIT_SUCCESS;
			TorchSupported = true;
			Frame = null;
			screenW = screenH = 0;
			None();
		}


		static void SetFrame(Texture2D tex)
		{
			Frame = tex;
			framePixels = tex.GetPixels32();
			images.Clear();
			foreach (var plane in UnityEngine.Object.FindObjectsOfType<BackgroundPlaneAbstractBehaviour>())
				plane.OnVideoBackgroundConfigChanged();
		}

		// The frame in the asked format, rows top first as a camera delivers them.
		internal static Image ImageIn(Image.PIXEL_FORMAT format)
		{
			if (images.TryGetValue(format, out Image image))
				return image;
			int bpp = format == Image.PIXEL_FORMAT.GRAYSCALE ? 1 : format == Image.PIXEL_FORMAT.RGB888 ? 3 : format == Image.PIXEL_FORMAT.RGBA8888 ? 4 : 0;
			if (bpp == 0)
				return null;
			int w = Frame.width, h = Frame.height;
			byte[] bytes = new byte[w * h * bpp];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color32 c = framePixels[(h - 1 - y) * w + x];
					int o = (y * w + x) * bpp;
					if (bpp == 1)
						bytes[o] = (byte)((c.r * 299 + c.g * 587 + c.b * 114) / 1000);
					else
					{
						bytes[o] = c.r; bytes[o + 1] = c.g; bytes[o + 2] = c.b;
						if (bpp == 4)
							bytes[o + 3] = c.a;
					}
				}
			return images[format] = new Image(w, h, w * bpp, bytes, format);
		}

		// Exceptions in the app's callbacks are logged, as Unity logs them, and do not stop Vuforia.
		internal static void Safely(Action call)
		{
			try { call(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		internal static Camera ARCamera()
		{
			var vb = VuforiaBehaviour.Instance;
			Camera cam = vb != null ? vb.GetComponentInChildren<Camera>() : null;
			return cam != null ? cam : Camera.main;
		}

		static bool IsARCamera(Camera cam)
		{
			var vb = VuforiaBehaviour.Instance;
			return vb != null && vb.isActiveAndEnabled && cam == ARCamera();
		}

		static IEnumerable<TrackableBehaviour> Behaviours() => TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();

		// Once a frame before Update: the target the host's picture shows is tracked and posed; every other is not found.
		static void Track()
		{
			if (!VuforiaRuntime.Instance.HasInitialized)
				return;
			if (Screen.width != screenW || Screen.height != screenH)
			{
				screenW = Screen.width;
				screenH = Screen.height;
				VuforiaRenderer.Instance.ConfigChanged();
			}
			var vb = VuforiaBehaviour.Instance;
			var tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
			bool running = vb != null && vb.isActiveAndEnabled && CameraDevice.Instance.IsActive() && tracker != null && tracker.IsActive;
			foreach (var tb in Behaviours())
			{
				bool seen = running && PageCode != null && tb.isActiveAndEnabled && tb.target.dataSet.active
					&& (tb.TrackableName == PageCode || tb.target is MultiTargetData m && m.parts.ContainsKey(PageCode));
				if (seen)
					Pose(tb, vb.transform);
				tb.SetStatus(seen ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NOT_FOUND);
			}
		}

		// Moves the camera rig so the AR camera looks straight down at the target's top face (or the part's face), its top
		// edge up in the view and its extent filling 80% (or the fill asked for) of the view on the tighter axis.
		static void Pose(TrackableBehaviour tb, Transform rig)
		{
			Camera cam = ARCamera();
			if (cam == null)
				return;
			Transform t = tb.transform;
			Vector3 min = tb.target.min, max = tb.target.max, s = t.lossyScale;
			Vector3 centre = new Vector3((min.x + max.x) * 0.5f, max.y, (min.z + max.z) * 0.5f);
			Quaternion turn = Quaternion.identity;
			Vector2 size = new Vector2(max.x - min.x, max.z - min.z);
			if (tb.target is MultiTargetData multi && multi.parts.TryGetValue(PageCode, out var part))
				(centre, turn, size) = part;
			float halfX = size.x * 0.5f * Mathf.Abs(s.x), halfZ = size.y * 0.5f * Mathf.Abs(s.z);
			Matrix4x4 p = cam.projectionMatrix;
			float tanX = 1f / Mathf.Abs(p.m00), tanY = 1f / Mathf.Abs(p.m11);
			// A page too small to fill the view from beyond the near clip plane is seen from just past it, smaller.
			float distance = Mathf.Max(halfX / (fill * tanX), halfZ / (fill * tanY), cam.nearClipPlane * 1.01f);
			Vector3 top = t.TransformPoint(centre);
			Quaternion camRot = t.rotation * turn * Quaternion.LookRotation(Vector3.down, Vector3.forward);
			Vector3 camPos = top + t.rotation * turn * Vector3.up * distance;
			Transform ct = cam.transform;
			if (!ct.IsChildOf(rig))
				rig = ct;
			Quaternion rel = Quaternion.Inverse(rig.rotation) * ct.rotation;
			Vector3 relPos = Quaternion.Inverse(rig.rotation) * (ct.position - rig.position);
			rig.rotation = camRot * Quaternion.Inverse(rel);
			rig.position = camPos - rig.rotation * relPos;
		}
	}
}
