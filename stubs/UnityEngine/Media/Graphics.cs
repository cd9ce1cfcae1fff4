// Stand-in for Unity's Graphics, GL, GUILayout, Gizmos, Material and Shader: pixel copies only, shaders are names, material properties are stored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Graphics
	{
		// Scaled copy of source into dest (the screen when dest is null); the material's shader is not run.
		public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null); }
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			RenderTexture.active = dest;
			if (source is null || dest is null) return;
			dest.DrawScaled(source, 0, 0, dest.w, dest.h);
		}
		public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
		// Draws into RenderTexture.active, the rectangle given in GL's current pixel matrix.
		public static void DrawTexture(Rect screenRect, Texture texture)
		{
			var t = RenderTexture.active;
			if (t is null || texture is null) return;
			Rect m = GL.pixels ?? new Rect(0, 0, t.w, t.h);
			float x0 = (screenRect.xMin - m.x) / m.width * t.w, x1 = (screenRect.xMax - m.x) / m.width * t.w;
			float y0 = (screenRect.yMin - m.y) / m.height * t.h, y1 = (screenRect.yMax - m.y) / m.height * t.h;
			int l = (int)Math.Round(Math.Min(x0, x1)), b = (int)Math.Round(Math.Min(y0, y1));
			t.DrawScaled(texture, l, b, (int)Math.Round(Math.Max(x0, x1)) - l, (int)Math.Round(Math.Max(y0, y1)) - b);
		}
	}

	// Immediate-mode drawing, 2D only: each quad, an upright rectangle in GL's current pixel matrix as its callers draw it,
	// copies the texture of the material last passed to SetPass, at the texture coordinates interpolated across the quad and
	// tinted by GL.Color, into RenderTexture.active, blended by alpha (source over destination). Clear fills the target.
	public static class GL
	{
		public const int QUADS = 7;
		internal static Rect? pixels;
		internal static Texture bound;
		static readonly Stack<Rect?> saved = new Stack<Rect?>();
		static readonly List<(Vector2 uv, Vector2 at)> corners = new List<(Vector2, Vector2)>();
		static Vector2 uv;
		static Color tint = UnityEngine.Color.white;
		public static void PushMatrix() { saved.Push(pixels); }
		public static void PopMatrix() { pixels = saved.Count > 0 ? saved.Pop() : null; }
		public static void LoadPixelMatrix() { pixels = null; }
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { pixels = new Rect(left, bottom, right - left, top - bottom); }
		public static void Viewport(Rect pixelRect) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			if (clearColor && !(RenderTexture.active is null)) RenderTexture.active.Fill(backgroundColor);
		}
		public static void Begin(int mode) { corners.Clear(); }
		public static void End() { corners.Clear(); }
		public static void Color(Color c) { tint = c; }
		public static void TexCoord2(float x, float y) { uv = new Vector2(x, y); }
		public static void Vertex3(float x, float y, float z)
		{
			var t = RenderTexture.active;
			if (t is null) return;
			Rect m = pixels ?? new Rect(0, 0, t.w, t.h);
			corners.Add((uv, new Vector2((x - m.x) / m.width * t.w, (y - m.y) / m.height * t.h)));
			if (corners.Count == 4) { DrawQuad(t); corners.Clear(); }
		}

		// Pixels whose centres lie in the quad take the texel at their texture coordinates, bilinear across the corners.
		static void DrawQuad(Texture t)
		{
			if (bound is null) return;
			float x0 = corners.Min(c => c.at.x), x1 = corners.Max(c => c.at.x), y0 = corners.Min(c => c.at.y), y1 = corners.Max(c => c.at.y);
			if (x1 <= x0 || y1 <= y0) return;
			Vector2 At(float cx, float cy) => corners.OrderBy(c => (c.at - new Vector2(cx, cy)).sqrMagnitude).First().uv;
			Vector2 a = At(x0, y0), b = At(x1, y0), c = At(x0, y1), d = At(x1, y1);
			for (int y = Math.Max(0, (int)Math.Ceiling(y0 - 0.5f)); y < Math.Min(t.h, (int)Math.Ceiling(y1 - 0.5f)); y++)
				for (int x = Math.Max(0, (int)Math.Ceiling(x0 - 0.5f)); x < Math.Min(t.w, (int)Math.Ceiling(x1 - 0.5f)); x++)
				{
					float s = (x + 0.5f - x0) / (x1 - x0), r = (y + 0.5f - y0) / (y1 - y0);
					Vector2 p = (a * (1 - s) + b * s) * (1 - r) + (c * (1 - s) + d * s) * r;
					Color src = (Color)bound.Sample(p.x, p.y) * tint, dst = t.px[y * t.w + x];
					float k = src.a;
					t.px[y * t.w + x] = new Color(src.r * k + dst.r * (1 - k), src.g * k + dst.g * (1 - k), src.b * k + dst.b * (1 - k), k + dst.a * (1 - k));
				}
		}
	}

	// Immediate-mode GUI and editor gizmos: nothing is shown, so no button is ever pressed.
	public static class GUILayout
	{
		public static bool Button(string text) { return false; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
		public static Shader Find(string name)
		{
			if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
			return s;
		}
		public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader;
		public int renderQueue = 2000;

		public Material(Shader shader) { this.shader = shader; name = shader is null ? "" : shader.name; }
		public Material(Material source)
		{
			shader = source.shader; name = source.name; renderQueue = source.renderQueue;
			foreach (var kv in source.props) props[kv.Key] = kv.Value;
		}
		public Texture mainTexture { get { return props.TryGetValue("_MainTex", out var t) ? t as Texture : null; } set { SetTexture("_MainTex", value); } }
		public Color color { get { return props.TryGetValue("_Color", out var c) ? (Color)c : Color.white; } set { SetColor("_Color", value); } }
		public void SetFloat(string n, float v) { props[n] = v; }
		public float GetFloat(string n) { return props.TryGetValue(n, out var v) && v is float f ? f : 0; }
		public void SetInt(string n, int v) { props[n] = (float)v; }
		public void SetColor(string n, Color v) { props[n] = v; }
		public void SetMatrix(string n, Matrix4x4 v) { props[n] = v; }
		public Matrix4x4 GetMatrix(string n) { return props.TryGetValue(n, out var m) ? (Matrix4x4)m : Matrix4x4.identity; }
		public void SetTexture(string n, Texture v) { props[n] = v; }
		public void SetTextureOffset(string n, Vector2 o) { props[n + "_Offset"] = o; }
		// Binds the material for GL's drawing: its main texture as it is now.
		public bool SetPass(int pass) { GL.bound = mainTexture; return true; }
	}
}
