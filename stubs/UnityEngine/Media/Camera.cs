// Stand-in for Unity's Camera: projection and view matrices, point conversions, and a frame render that produces only the background.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

	public class Camera : Behaviour
	{
		public delegate void CameraCallback(Camera cam);
		public static CameraCallback onPostRender;
		// The image a camera's background shows (for the AR camera: the current camera frame); null leaves the clear colour.
		public static Func<Camera, Texture> StandInBackground;

		public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture;
		Matrix4x4? customProjection;

		public static Camera main => Array.Find(allCameras, c => c.CompareTag("MainCamera"));
		public static Camera[] allCameras => Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled);

		// The camera's viewport in pixels of its target (the screen unless it renders to a texture).
		Rect PixelRect
		{
			get
			{
				float w = targetTexture is null ? Screen.width : targetTexture.width, h = targetTexture is null ? Screen.height : targetTexture.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}
		// Unless set, the projection follows the field of view and the viewport's aspect.
		public Matrix4x4 projectionMatrix
		{
			get
			{
				var r = PixelRect;
				return customProjection ?? Matrix4x4.Perspective(fieldOfView, r.height > 0 ? r.width / r.height : 1, nearClipPlane, farClipPlane);
			}
			set { customProjection = value; }
		}
		public void ResetProjectionMatrix() { customProjection = null; }
		public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(p);
			Vector4 c = projectionMatrix * new Vector4(v.x, v.y, v.z, 1);
			float w = Math.Abs(c.w) < 1e-12f ? 1e-12f : c.w;
			return new Vector3(c.x / w * 0.5f + 0.5f, c.y / w * 0.5f + 0.5f, -v.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		Vector3 ViewportToScreenPoint(Vector3 v) { var r = PixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		Vector3 ScreenToViewportPoint(Vector3 s) { var r = PixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
		// The camera-space point at the viewport position whose depth along the view is ndcZ (-1 near, 1 far).
		Vector3 Unproject(Vector3 v, float ndcZ)
		{
			Vector4 c = projectionMatrix.inverse * new Vector4(v.x * 2 - 1, v.y * 2 - 1, ndcZ, 1);
			return new Vector3(c.x / c.w, c.y / c.w, c.z / c.w);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 a = Unproject(v, -1), b = Unproject(v, 1);
			float t = Math.Abs(b.z - a.z) < 1e-12f ? 0 : (-v.z - a.z) / (b.z - a.z);
			return worldToCameraMatrix.inverse.MultiplyPoint3x4(a + (b - a) * t);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
		Ray ViewportPointToRay(Vector3 v)
		{
			var m = worldToCameraMatrix.inverse;
			Vector3 a = m.MultiplyPoint3x4(Unproject(v, -1)), b = m.MultiplyPoint3x4(Unproject(v, 1));
			return new Ray(a, b - a);
		}
		public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }

		// Renders every active camera in depth order; run once a frame after LateUpdate.
		internal static void RenderAll()
		{
			var list = allCameras;
			Array.Sort(list, (a, b) => a.depth.CompareTo(b.depth));
			foreach (var c in list) if (c.isActiveAndEnabled) c.Render();
		}

		// Fills the frame with the background (StandInBackground or the clear colour), then runs the camera's
		// OnPreRender, OnPostRender and OnRenderImage chain as Unity orders them.
		void Render()
		{
			Send("OnPreRender");
			var effects = MediaFrame.Receivers(this, "OnRenderImage");
			RenderTexture frame = null;
			if (effects.Count > 0 || !(targetTexture is null))
			{
				var r = PixelRect;
				frame = effects.Count > 0 ? RenderTexture.GetTemporary(Math.Max(1, (int)r.width), Math.Max(1, (int)r.height)) : targetTexture;
				var bg = StandInBackground?.Invoke(this);
				if (!(bg is null)) frame.DrawScaled(bg, 0, 0, frame.w, frame.h);
				else if (clearFlags == CameraClearFlags.Skybox || clearFlags == CameraClearFlags.SolidColor) frame.Fill(backgroundColor);
			}
			Send("OnPostRender");
			onPostRender?.Invoke(this);
			for (int i = 0; i < effects.Count; i++)
			{
				var dest = i == effects.Count - 1 ? targetTexture : RenderTexture.GetTemporary(frame.w, frame.h);
				MediaFrame.Call(effects[i].m, effects[i].b, new object[] { frame, dest });
				RenderTexture.ReleaseTemporary(frame);
				frame = dest;
			}
		}

		void Send(string name)
		{
			foreach (var (b, m) in MediaFrame.Receivers(this, name)) if (b.enabled) MediaFrame.Call(m, b, m.GetParameters().Length == 0 ? null : new object[] { this });
		}
	}
}
