// Stand-in for Unity's meshes and renderers: Mesh data, MeshFilter, Renderer material instancing, Light, TextMesh, Canvas (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		readonly List<Vector2>[] uvs = { new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>() };
		public int[] triangles = new int[0];
		public Vector3[] normals = new Vector3[0];
		public Bounds bounds { get; private set; }

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public Vector2[] uv { get { return uvs[0].ToArray(); } set { SetUVs(0, new List<Vector2>(value)); } }
		public void GetUVs(int channel, List<Vector2> into) { into.Clear(); into.AddRange(uvs[channel]); }
		public void SetUVs(int channel, List<Vector2> from) { uvs[channel] = new List<Vector2>(from); }
		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(verts[0], Vector3.zero);
			foreach (var v in verts) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals()
		{
			var n = new Vector3[verts.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
		public int blendShapeCount => 0; // the stand-in's meshes carry no blend shapes
		internal Mesh Copy()
		{
			var m = new Mesh { name = name + " Instance", verts = verts, triangles = (int[])triangles.Clone(), normals = (Vector3[])normals.Clone(), bounds = bounds };
			for (int i = 0; i < uvs.Length; i++) m.uvs[i] = new List<Vector2>(uvs[i]);
			return m;
		}
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		bool own;
		public Mesh sharedMesh { get { return shared; } set { shared = value; own = false; } }
		// Unity gives the object its own copy of the mesh the first time .mesh is read.
		public Mesh mesh
		{
			get { if (!own && !(shared is null)) { shared = shared.Copy(); own = true; } return shared; }
			set { shared = value; own = true; }
		}
	}

	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		bool[] own = new bool[0];
		public bool enabled { get; set; } = true;
		public int sortingOrder;
		public string sortingLayerName = "Default";

		public Material sharedMaterial { get { return mats.Length > 0 ? mats[0] : null; } set { sharedMaterials = new[] { value }; } }
		public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); own = new bool[mats.Length]; } }
		// Reading .material gives this renderer its own copy of the shared material, as Unity does.
		public Material material
		{
			get { return mats.Length > 0 ? Instance(0) : null; }
			set { sharedMaterial = value; own[0] = true; }
		}
		public Material[] materials
		{
			get { for (int i = 0; i < mats.Length; i++) Instance(i); return (Material[])mats.Clone(); }
			set { sharedMaterials = value; Array.Fill(own, true); }
		}
		Material Instance(int i)
		{
			if (!own[i] && !(mats[i] is null)) { mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" }; own[i] = true; }
			return mats[i];
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		float[] weights = new float[0];
		public Mesh sharedMesh;
		public float GetBlendShapeWeight(int index) { return index < weights.Length ? weights[index] : 0; }
		public void SetBlendShapeWeight(int index, float value) { if (index >= weights.Length) Array.Resize(ref weights, index + 1); weights[index] = value; }
	}

	public class Light : Behaviour
	{
		public float intensity = 1;
		public Color color = Color.white;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera;
	}
}

namespace UnityEngine.Rendering
{
	// The app imports the namespace and uses none of its types.
	public enum ShadowCastingMode { }
}

namespace UnityEngine.UI
{
	// Unity's UI components; the app draws its UI with NGUI and uses none of them beyond importing the namespace.
	public static class DefaultControls { }
}
