// Stand-in for Unity's textures: Texture, Texture2D and RenderTexture as pixel buffers (rows bottom-up), PNG/JPG coding.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
	public enum FilterMode { Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		static int nextId;
		static readonly Dictionary<int, WeakReference<Texture>> byId = new Dictionary<int, WeakReference<Texture>>();
		internal Color32[] px = new Color32[0];
		internal int w, h;
		readonly int nativeId;
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

		public Texture()
		{
			lock (byId) { nativeId = ++nextId; byId[nativeId] = new WeakReference<Texture>(this); }
		}
		public int width => w;
		public int height => h;
		internal void Size(int nw, int nh)
		{
			nw = Math.Max(nw, 0); nh = Math.Max(nh, 0);
			if (nw == w && nh == h && px.Length == w * h) return;
			w = nw; h = nh; px = new Color32[w * h];
		}
		public int GetNativeTextureID() { return nativeId; }

		// The texture a native id names, as the phone side looks it up (null once collected).
		public static Texture StandInFind(int nativeId)
		{
			lock (byId) return byId.TryGetValue(nativeId, out var r) && r.TryGetTarget(out var t) ? t : null;
		}
		// The texture's pixels, rows bottom-up, as the phone side reads them.
		public Color32[] StandInPixels => px;

		internal Color32 Sample(float u, float v)
		{
			if (w == 0 || h == 0) return new Color32(0, 0, 0, 0);
			int x = Math.Clamp((int)(u * w), 0, w - 1), y = Math.Clamp((int)(v * h), 0, h - 1);
			return px[y * w + x];
		}
		// Scaled copy (nearest pixel) of src into the rectangle x0,y0,cw,ch of this texture.
		internal void DrawScaled(Texture src, int x0, int y0, int cw, int ch)
		{
			for (int y = Math.Max(0, y0); y < Math.Min(h, y0 + ch); y++)
				for (int x = Math.Max(0, x0); x < Math.Min(w, x0 + cw); x++)
					px[y * w + x] = src.Sample((x - x0 + 0.5f) / cw, (y - y0 + 0.5f) / ch);
		}
		internal void Fill(Color32 c) { Array.Fill(px, c); }
	}

	public class Texture2D : Texture
	{
		TextureFormat fmt;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			fmt = textureFormat;
			Size(width, height);
			Fill(new Color32(205, 205, 205, Opaque ? (byte)255 : (byte)205));
		}
		bool Opaque => fmt == TextureFormat.RGB24;
		Color32 Store(Color32 c) { if (Opaque) c.a = 255; return c; }

		public Color[] GetPixels() { return Array.ConvertAll(px, c => (Color)c); }
		public void SetPixels(Color[] c) { SetPixels32(Array.ConvertAll(c, x => (Color32)x)); }
		public Color32[] GetPixels32() { return (Color32[])px.Clone(); }
		public void SetPixels32(Color32[] c)
		{
			if (c == null || c.Length < px.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < px.Length; i++) px[i] = Store(c[i]);
		}
		/// <summary>
		/// The Apply overloads are empty because px is the texture itself. Written pixels show at
		/// once, for example in DrawScaled, where Unity shows them only after Apply.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public void Compress(bool highQuality) { }
		public bool Resize(int width, int height) { Size(width, height); return true; }

		// Copies the rectangle of RenderTexture.active to destX, destY.
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			Texture s = RenderTexture.active;
			// With no active RenderTexture this stub copies nothing, where Unity reads from the
			// screen.
			if (s is null) return;
			int sx = (int)source.x, sy = (int)source.y;
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
				{
					int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
					if (x >= 0 && y >= 0 && x < s.w && y < s.h && dx < w && dy < h) px[dy * w + dx] = Store(s.px[y * s.w + x]);
				}
		}

		byte[] Rows(int comp)
		{
			var b = new byte[w * h * comp];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color32 c = px[(h - 1 - y) * w + x];
					int o = (y * w + x) * comp;
					b[o] = c.r; b[o + 1] = c.g; b[o + 2] = c.b;
					if (comp == 4) b[o + 3] = c.a;
				}
			return b;
		}
		public byte[] EncodeToPNG()
		{
			int comp = Opaque ? 3 : 4;
			using var ms = new MemoryStream();
			new ImageWriter().WritePng(Rows(comp), w, h, comp == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
			return ms.ToArray();
		}
		public byte[] EncodeToJPG() { return EncodeToJPG(75); }
		public byte[] EncodeToJPG(int quality)
		{
			using var ms = new MemoryStream();
			new ImageWriter().WriteJpg(Rows(3), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, quality);
			return ms.ToArray();
		}
		public bool LoadImage(byte[] data) { return LoadImage(data, false); }
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			ImageResult img;
			try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			bool png = data.Length > 3 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
			fmt = png ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			Size(img.Width, img.Height);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int o = ((h - 1 - y) * w + x) * 4;
					px[y * w + x] = Store(new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]));
				}
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> pool = new List<RenderTexture>();
		public int depth;
		readonly RenderTextureFormat format;
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			Size(width, height);
			this.depth = depth;
			this.format = format;
		}
		public bool Create() { return true; }
		public void Release() { }

		public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			lock (pool)
			{
				int i = pool.FindIndex(r => r.w == width && r.h == height && r.depth == depthBuffer && r.format == format);
				if (i >= 0) { var r = pool[i]; pool.RemoveAt(i); return r; }
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}
		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp is null) return;
			lock (pool) if (!pool.Contains(temp)) pool.Add(temp);
		}
	}
}
