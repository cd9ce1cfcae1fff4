/*
 * Captures a transform's position, rotation and scale in local or world space, and later writes
 * them back in that same space.
 */
using UnityEngine;

/// <summary>
/// Stores a transform's values.
/// </summary>
public class StoredTransform
{
	public Vector3 position = Vector3.zero;
	public Quaternion rotation = Quaternion.identity;
	public Vector3 scale = Vector3.one;
	/// <summary>
	/// Determines whether the stored transform was stored in local space.
	/// </summary>
	public bool	isLocal;

	public StoredTransform()
	{
	}

	/// <summary>
	/// With no second argument, the values are captured in local space.
	/// </summary>
	public static StoredTransform CreateFrom(Transform t, bool local = true)
	{
		StoredTransform st = new StoredTransform();
		st.From(t, local);
		return st;
	}

	public void From(Transform t, bool local)
	{
		if (local)
		{
			position = t.localPosition;
			rotation = t.localRotation;
			scale = t.localScale;
		}
		else
		{
			position = t.position;
			rotation = t.rotation;
			// Scale is localScale in both modes, because Transform offers world scale only as a
			// read-only lossyScale.
			scale = t.localScale;
		}

		isLocal = local;
	}

	public void To(Transform t)
	{
		if (isLocal)
		{	
			t.localPosition = position;
			t.localRotation = rotation;
			t.localScale = scale;
		}
		else
		{
			t.position = position;
			t.rotation = rotation;
			t.localScale = scale;
		}
	}
}
