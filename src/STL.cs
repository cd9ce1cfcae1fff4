using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Writes the meshes of an object and its children as one STL model, for 3D printing.
/// </summary>
public static class STL
{
	/// <summary>
	/// Each mesh (MeshFilter or SkinnedMeshRenderer) is placed as it sits under go, then moved by
	/// transform. Unity's left-handed y-up space becomes STL's right-handed z-up space (y and z
	/// swapped, triangles rewound). ascii picks the text form over the binary one. False when there
	/// is no triangle to write or the file cannot be written.
	/// </summary>
	public static bool Export(GameObject go, string path, Matrix4x4 transform, bool ascii)
	{
		if (go == null)
		{
			Logger.LogError("STL", "Export: no object");
			return false;
		}

		List<Vector3> triangles = new List<Vector3>();
		Matrix4x4 worldToRoot = go.transform.worldToLocalMatrix;
		foreach (Component c in go.GetComponentsInChildren<Component>())
		{
			Mesh mesh = c is MeshFilter ? ((MeshFilter)c).sharedMesh : c is SkinnedMeshRenderer ? ((SkinnedMeshRenderer)c).sharedMesh : null;
			if (mesh == null)
			{
				continue;
			}

			Matrix4x4 m = transform * worldToRoot * c.transform.localToWorldMatrix;
			Vector3[] vertices = mesh.vertices;
			int[] indices = mesh.triangles;
			for (int i = 0; i + 2 < indices.Length; i += 3)
			{
				triangles.Add(ToSTL(m.MultiplyPoint3x4(vertices[indices[i]])));
				triangles.Add(ToSTL(m.MultiplyPoint3x4(vertices[indices[i + 2]])));
				triangles.Add(ToSTL(m.MultiplyPoint3x4(vertices[indices[i + 1]])));
			}
		}

		if (triangles.Count == 0)
		{
			Logger.LogError("STL", "Export: no mesh under " + go.name);
			return false;
		}

		try
		{
			if (ascii)
			{
				WriteAscii(go.name, triangles, path);
			}
			else
			{
				WriteBinary(go.name, triangles, path);
			}
		}
		catch (Exception e)
		{
			Logger.LogError("STL", "Export to " + path + " failed: " + e.Message);
			return false;
		}
		return true;
	}

	static Vector3 ToSTL(Vector3 v)
	{
		return new Vector3(v.x, v.z, v.y);
	}

	static Vector3 Normal(List<Vector3> t, int i)
	{
		return Vector3.Cross(t[i + 1] - t[i], t[i + 2] - t[i]).normalized;
	}

	static void WriteAscii(string name, List<Vector3> t, string path)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("solid ").Append(name).Append('\n');
		for (int i = 0; i < t.Count; i += 3)
		{
			sb.Append("facet normal ").Append(Format(Normal(t, i))).Append("\n outer loop\n");
			for (int k = 0; k < 3; k++)
			{
				sb.Append("  vertex ").Append(Format(t[i + k])).Append('\n');
			}
			sb.Append(" endloop\nendfacet\n");
		}
		sb.Append("endsolid ").Append(name).Append('\n');
		File.WriteAllText(path, sb.ToString());
	}

	static string Format(Vector3 v)
	{
		return v.x.ToString("e", CultureInfo.InvariantCulture) + " " + v.y.ToString("e", CultureInfo.InvariantCulture) + " " + v.z.ToString("e", CultureInfo.InvariantCulture);
	}

	// 80-byte header, triangle count, then per triangle its normal, three corners and a zero attribute.
	static void WriteBinary(string name, List<Vector3> t, string path)
	{
		using (BinaryWriter w = new BinaryWriter(File.Create(path)))
		{
			byte[] header = new byte[80];
			Encoding.ASCII.GetBytes(name, 0, Math.Min(name.Length, 80), header, 0);
			w.Write(header);
			w.Write((uint)(t.Count / 3));
			for (int i = 0; i < t.Count; i += 3)
			{
				Vector3 n = Normal(t, i);
				w.Write(n.x); w.Write(n.y); w.Write(n.z);
				for (int k = 0; k < 3; k++)
				{
					w.Write(t[i + k].x); w.Write(t[i + k].y); w.Write(t[i + k].z);
				}
				w.Write((ushort)0);
			}
		}
	}
}
