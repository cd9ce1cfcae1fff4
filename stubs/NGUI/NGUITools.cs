// Stand-in for NGUI's helpers: NGUITools (activation, children, sounds), NGUIMath (pivots, widget bounds) and RealTime (unscaled time).
using UnityEngine;

public static class NGUITools
{
	public static AudioSource audioSource;
	static AudioClip lastClip;
	static float lastClipTime;

	public static bool GetActive(GameObject go) => go && go.activeInHierarchy;

	// As NGUI's compatibility mode: activating an object whose children are all inactive activates them all.
	public static void SetActive(GameObject go, bool state)
	{
		if (!go) return;
		if (state) Activate(go.transform);
		else go.SetActive(false);
	}

	static void Activate(Transform t)
	{
		t.gameObject.SetActive(true);
		for (int i = 0; i < t.childCount; ++i) if (t.GetChild(i).gameObject.activeSelf) return;
		for (int i = 0; i < t.childCount; ++i) Activate(t.GetChild(i));
	}

	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		Adopt(parent, go);
		return go;
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		go.name = prefab.name;
		Adopt(parent, go);
		return go;
	}

	static void Adopt(GameObject parent, GameObject go)
	{
		if (parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	// Plays on audioSource when set, else on an AudioSource beside the scene's AudioListener; repeats of a clip within 0.1 s are dropped.
	public static AudioSource PlaySound(AudioClip clip)
	{
		if (clip == null || (clip == lastClip && lastClipTime + 0.1f > RealTime.time)) return null;
		lastClip = clip;
		lastClipTime = RealTime.time;
		AudioSource source = audioSource;
		if (source == null)
		{
			AudioListener listener = Object.FindObjectOfType<AudioListener>();
			if (listener == null || !listener.enabled) return null;
			source = listener.GetComponent<AudioSource>() ?? listener.gameObject.AddComponent<AudioSource>();
		}
		// Always plays at full volume; NGUI's PlaySound scales the clip by NGUITools.soundVolume,
		// which is kept in PlayerPrefs "Sound", and plays nothing when the result is near zero,
		// but this stub skips that.
		source.PlayOneShot(clip, 1f);
		return source;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}
}

public static class NGUIMath
{
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		int i = (int)pv;
		return new Vector2(i % 3 * 0.5f, 1f - i / 3 * 0.5f);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans) => CalculateRelativeWidgetBounds(trans, trans, false);

	// Bounds of the enabled widgets under content, in relativeTo's local space.
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
		bool isSet = false;
		void Walk(Transform t, bool isRoot)
		{
			if (!considerInactive && !NGUITools.GetActive(t.gameObject)) return;
			UIPanel p = isRoot ? null : t.GetComponent<UIPanel>();
			if (p != null && !p.enabled) return;
			UIWidget w = t.GetComponent<UIWidget>();
			if (w != null && w.enabled)
				foreach (Vector3 c in w.worldCorners)
				{
					Vector3 v = relativeTo.InverseTransformPoint(c);
					min = Vector3.Min(min, v);
					max = Vector3.Max(max, v);
					isSet = true;
				}
			for (int i = 0; i < t.childCount; ++i) Walk(t.GetChild(i), false);
		}
		if (relativeTo != null && content != null) Walk(content, true);
		if (!isSet) return new Bounds(Vector3.zero, Vector3.zero);
		Bounds b = new Bounds(min, Vector3.zero);
		b.Encapsulate(max);
		return b;
	}
}

public static class RealTime
{
	public static float time => Time.unscaledTime;
	public static float deltaTime => Time.unscaledDeltaTime;
}
