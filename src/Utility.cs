using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Helpers shared across the app: emptying a hierarchy, texture copies and sizes, the capture cue
/// and mask drawn on a page, and a garbage collection run after content is dropped.
/// </summary>
public static class Utility
{
	private static readonly float CueBorder = 0.02f;   // width of the cue frame, as a share of the page width
	private static readonly float CueLift = 0.001f;    // height above the page, so the cue is not hidden by it

	/// <summary>
	/// Children are detached before being destroyed, so grids and tables laid out in the same frame
	/// no longer count them.
	/// </summary>
	public static void DestroyAllChildren(Transform parent)
	{
		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			Transform child = parent.GetChild(i);
			child.parent = null;
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Side of the square render texture the shader extraction draws the page into.
	/// </summary>
	public static int GetRTTShaderSize()
	{
		return SystemInfo.graphicsMemorySize >= 1024 ? 1024 : 512;
	}

	/// <summary>
	/// Side of the square extracted page texture: the power of two nearest to the shorter side of
	/// the camera image (the page can't show more detail than that), between 256 and 1024. It is a
	/// multiple of 4, as the threaded extraction splits it into 4 by 4 blocks.
	/// </summary>
	public static int ChooseExtractedTextureSize(int cameraWidth, int cameraHeight)
	{
		int side = Mathf.Min(cameraWidth, cameraHeight);
		int size = 256;
		while (size < 1024 && size + size / 2 < side)
		{
			size *= 2;
		}
		return size;
	}

	public static Texture2D CopyRenderTexture(RenderTexture source, TextureFormat format)
	{
		RenderTexture previous = RenderTexture.active;
		RenderTexture.active = source;
		Texture2D copy = new Texture2D(source.width, source.height, format, false);
		copy.filterMode = FilterMode.Bilinear;
		copy.wrapMode = TextureWrapMode.Clamp;
		copy.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
		copy.Apply();
		RenderTexture.active = previous;
		return copy;
	}

	/// <summary>
	/// A new texture of the given size, bilinearly sampled from the source; null for no source.
	/// </summary>
	public static Texture2D ResizeTexture(Texture2D source, Vector2 size, bool mipmap)
	{
		if (source == null)
		{
			return null;
		}

		int w = Mathf.Max(1, (int)size.x);
		int h = Mathf.Max(1, (int)size.y);
		int sw = source.width;
		int sh = source.height;
		Color32[] src = source.GetPixels32();
		Color32[] dst = new Color32[w * h];

		for (int y = 0; y < h; y++)
		{
			float fy = Mathf.Clamp((y + 0.5f) * sh / h - 0.5f, 0, sh - 1);
			int y0 = (int)fy;
			int y1 = Mathf.Min(y0 + 1, sh - 1);
			float ty = fy - y0;
			for (int x = 0; x < w; x++)
			{
				float fx = Mathf.Clamp((x + 0.5f) * sw / w - 0.5f, 0, sw - 1);
				int x0 = (int)fx;
				int x1 = Mathf.Min(x0 + 1, sw - 1);
				float tx = fx - x0;
				Color32 bottom = Lerp(src[y0 * sw + x0], src[y0 * sw + x1], tx);
				Color32 top = Lerp(src[y1 * sw + x0], src[y1 * sw + x1], tx);
				dst[y * w + x] = Lerp(bottom, top, ty);
			}
		}

		Texture2D resized = new Texture2D(w, h, TextureFormat.ARGB32, mipmap);
		resized.SetPixels32(dst);
		resized.Apply();
		return resized;
	}

	private static Color32 Lerp(Color32 a, Color32 b, float t)
	{
		return new Color32(
			(byte)(a.r + (b.r - a.r) * t + 0.5f),
			(byte)(a.g + (b.g - a.g) * t + 0.5f),
			(byte)(a.b + (b.b - a.b) * t + 0.5f),
			(byte)(a.a + (b.a - a.a) * t + 0.5f));
	}

	/// <summary>
	/// The frame drawn around a page that shows whether all of it is in view; its colour is set by
	/// the page. It lies on the page plane (x right, z up) under the page object.
	/// </summary>
	public static GameObject CreateCaptureCue(ColARPage page)
	{
		float scale = PageScale(page);
		Vector3 right = page.TargetRight / scale;
		Vector3 up = page.TargetUp / scale;
		float margin = right.magnitude * CueBorder;
		Vector3 planeX = right + right.normalized * margin * 2;
		Vector3 planeY = up + up.normalized * margin * 2;
		Vector3 centre = (page.TargetBottomLeft / scale) + (right + up) / 2 + Vector3.up * CueLift;
		return CreateCaptureCue("Capture Cue [" + page.PageCode + "]", planeX, planeY, centre, page.transform);
	}

	/// <summary>
	/// A rectangular frame spanning planeX by planeY (full lengths), centred at offset under root.
	/// </summary>
	public static GameObject CreateCaptureCue(string name, Vector3 planeX, Vector3 planeY, Vector3 offset, Transform root)
	{
		float border = Mathf.Min(planeX.magnitude, planeY.magnitude) * CueBorder;
		Vector3 hx = planeX / 2;
		Vector3 hy = planeY / 2;
		Vector3 ix = hx - planeX.normalized * border;
		Vector3 iy = hy - planeY.normalized * border;

		// Outer corners 0-3 and inner corners 4-7, counter-clockwise from bottom-left.
		Vector3[] vertices = {
			-hx - hy, hx - hy, hx + hy, -hx + hy,
			-ix - iy, ix - iy, ix + iy, -ix + iy
		};
		int[] triangles = new int[24];
		for (int side = 0; side < 4; side++)
		{
			int next = (side + 1) % 4;
			int[] quad = { side, 4 + side, next, next, 4 + side, 4 + next };
			Array.Copy(quad, 0, triangles, side * 6, 6);
		}

		GameObject cue = CreateMeshObject(name, vertices, triangles, root, offset);
		cue.GetComponent<Renderer>().material = new Material(Shader.Find("Unlit/Color"));
		return cue;
	}

	/// <summary>
	/// A plane covering the page; the page turns its renderer on only when its info asks for a mask.
	/// </summary>
	public static GameObject CreateMask(ColARPage page)
	{
		float scale = PageScale(page);
		Vector3 bottomLeft = page.TargetBottomLeft / scale;
		Vector3 right = page.TargetRight / scale;
		Vector3 up = page.TargetUp / scale;
		Vector3[] vertices = { bottomLeft, bottomLeft + right, bottomLeft + right + up, bottomLeft + up };
		int[] triangles = { 0, 2, 1, 0, 3, 2 };

		GameObject mask = CreateMeshObject("Mask [" + page.PageCode + "]", vertices, triangles, page.transform, Vector3.up * CueLift / 2);
		Renderer renderer = mask.GetComponent<Renderer>();
		renderer.material = new Material(Shader.Find("DepthMask"));
		renderer.enabled = false;
		return mask;
	}

	/// <summary>
	/// The target sizes are in world units; the cue and mask are built in the page's own space.
	/// </summary>
	private static float PageScale(ColARPage page)
	{
		float scale = page.transform.lossyScale.x;
		return Mathf.Approximately(scale, 0f) ? 1f : scale;
	}

	private static GameObject CreateMeshObject(string name, Vector3[] vertices, int[] triangles, Transform parent, Vector3 localPosition)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = localPosition;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;

		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		go.AddComponent<MeshFilter>().mesh = mesh;
		go.AddComponent<MeshRenderer>();
		return go;
	}

	/// <summary>
	/// Started at the end of a frame in which content was destroyed: waits for the destruction to
	/// happen, then frees the unused assets and runs the collector.
	/// </summary>
	public static IEnumerator GarbageCollect()
	{
		yield return new WaitForEndOfFrame();
		yield return Resources.UnloadUnusedAssets();
		GC.Collect();
	}
}
