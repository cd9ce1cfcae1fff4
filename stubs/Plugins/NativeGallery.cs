// Stand-in for the NativeGallery plug-in: the "user" picks the image file the host names (or cancels), after the permission answer the host sets.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

public static class NativeGallery
{
	public enum Permission { Denied = 0, Granted = 1 }
	public delegate void MediaPickCallback(string path);

	// Host options: the file the user picks in the gallery (null: the user backs out) and the permission answer.
	public static string StandInPickedFile;
	public static Permission StandInPermission = Permission.Granted;

	static List<System.Action> pending = new List<System.Action>();

	static NativeGallery()
	{
		Engine.FrameStarted += () =>
		{
			List<System.Action> due = pending;
			pending = new List<System.Action>();
			foreach (System.Action pick in due)
				pick();
		};
	}

	/// <summary>
	/// Unlike the plug-in, no gallery or permission prompt opens here; StandInPermission is the
	/// answer, and only when it is Granted does the callback receive StandInPickedFile as read at
	/// this call, at the next frame start.
	/// </summary>
	public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*", int maxSize = -1)
	{
		if (StandInPermission == Permission.Granted)
		{
			string picked = StandInPickedFile;
			pending.Add(() => callback?.Invoke(picked));
		}
		return StandInPermission;
	}

	public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true, bool generateMipmaps = true, bool linearColorSpace = false)
	{
		if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
			return null;
		Texture2D loaded = new Texture2D(2, 2, TextureFormat.RGBA32, generateMipmaps, linearColorSpace);
		if (!loaded.LoadImage(File.ReadAllBytes(imagePath)))
			return null;
		int longest = Mathf.Max(loaded.width, loaded.height);
		if (maxSize <= 0 || longest <= maxSize)
		{
			loaded.Apply(generateMipmaps, markTextureNonReadable);
			return loaded;
		}
		int w = Mathf.Max(1, loaded.width * maxSize / longest), h = Mathf.Max(1, loaded.height * maxSize / longest);
		Color32[] source = loaded.GetPixels32(), pixels = new Color32[w * h];
		int sw = loaded.width, sh = loaded.height;
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
			{
				int x0 = x * sw / w, x1 = Mathf.Max(x0 + 1, (x + 1) * sw / w), y0 = y * sh / h, y1 = Mathf.Max(y0 + 1, (y + 1) * sh / h);
				int r = 0, g = 0, b = 0, a = 0, n = (x1 - x0) * (y1 - y0);
				for (int sy = y0; sy < y1; sy++)
					for (int sx = x0; sx < x1; sx++)
					{
						Color32 c = source[sy * sw + sx];
						r += c.r; g += c.g; b += c.b; a += c.a;
					}
				pixels[y * w + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
			}
		Texture2D scaled = new Texture2D(w, h, TextureFormat.RGBA32, generateMipmaps, linearColorSpace);
		scaled.SetPixels32(pixels);
		scaled.Apply(generateMipmaps, markTextureNonReadable);
		Object.Destroy(loaded);
		return scaled;
	}
}
