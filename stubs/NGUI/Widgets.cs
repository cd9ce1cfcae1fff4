// Stand-in for NGUI's widgets (UIRect, UIWidget, sprites, textures, labels, panels, atlas, root): state, alpha through parents, anchors, geometry corners.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;
		public AnchorPoint(float relative) { this.relative = relative; }
		public void Set(Transform t, float rel, int abs) { target = t; relative = rel; absolute = abs; }
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f), rightAnchor = new AnchorPoint(1f), bottomAnchor = new AnchorPoint(0f), topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }
	public UIRect parent => transform.parent != null ? NGUITools.FindInParents<UIRect>(transform.parent.gameObject) : null;
	public float finalAlpha { get { UIRect p = parent; return p != null ? p.finalAlpha * alpha : alpha; } }
	public bool isAnchored => leftAnchor.target || rightAnchor.target || bottomAnchor.target || topAnchor.target;
	// Corners in world space: bottom-left, top-left, top-right, bottom-right.
	public abstract Vector3[] worldCorners { get; }

	public void SetAnchor(GameObject go, float left, int leftOffset, float bottom, int bottomOffset, float right, int rightOffset, float top, int topOffset)
	{
		Transform t = go != null ? go.transform : null;
		leftAnchor.Set(t, left, leftOffset);
		bottomAnchor.Set(t, bottom, bottomOffset);
		rightAnchor.Set(t, right, rightOffset);
		topAnchor.Set(t, top, topOffset);
		ResetAndUpdateAnchors();
	}

	public void SetAnchor(GameObject go, int left, int bottom, int right, int top) { SetAnchor(go, 0f, left, 0f, bottom, 1f, right, 1f, top); }

	public void ResetAndUpdateAnchors() { if (isAnchored) OnAnchor(); }

	protected virtual void OnAnchor() { }

	protected virtual void Update() { if (isAnchored) OnAnchor(); }
}

public class UIWidget : UIRect
{
	// The values are NGUI's: NGUIMath.GetPivotOffset reads the column and row from them.
	public enum Pivot { TopLeft = 0, Top = 1, Center = 4 }

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
	public int depth;
	/// <summary>
	/// Plain fields that take any value; NGUI's width and height setters clamp to the widget's
	/// minimum size and mark it changed.
	/// </summary>
	public int width = 100, height = 100;
	public UIDrawCall drawCall;

	public override float alpha { get { return color.a; } set { color.a = value; } }
	/// <summary>
	/// Gives null when no UIPanel is above; NGUI's getter caches the panel and can create one when
	/// none is found.
	/// </summary>
	public UIPanel panel => NGUITools.FindInParents<UIPanel>(gameObject);
	public bool isVisible { get { UIPanel p = panel; return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f && (p == null || p.enabled); } }
	public int raycastDepth { get { UIPanel p = panel; return p != null ? depth + p.depth * 1000 : depth; } }
	public Vector2 pivotOffset => NGUIMath.GetPivotOffset(pivot);
	// Local rectangle as x0, y0, x1, y1.
	public Vector4 drawingDimensions { get { Vector2 o = pivotOffset; float x0 = -o.x * width, y0 = -o.y * height; return new Vector4(x0, y0, x0 + width, y0 + height); } }

	public override Vector3[] worldCorners
	{
		get
		{
			Vector4 v = drawingDimensions;
			return new[] { transform.TransformPoint(v.x, v.y, 0f), transform.TransformPoint(v.x, v.w, 0f), transform.TransformPoint(v.z, v.w, 0f), transform.TransformPoint(v.z, v.y, 0f) };
		}
	}

	/// <summary>
	/// Only stores the two numbers; NGUI's SetDimensions also marks the widget changed so its
	/// geometry and anchors follow.
	/// </summary>
	public void SetDimensions(int w, int h) { width = w; height = h; }

	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;
		Vector4 v = drawingDimensions;
		box.center = new Vector3((v.x + v.z) * 0.5f, (v.y + v.w) * 0.5f, box.center.z);
		box.size = new Vector3(v.z - v.x, v.w - v.y, box.size.z);
	}


	protected override void OnAnchor()
	{
		Transform p = transform.parent;
		Vector3 pos = transform.localPosition;
		Vector2 o = pivotOffset;
		float lt = Edge(leftAnchor, p, 0, pos.x - o.x * width), rt = Edge(rightAnchor, p, 0, pos.x + (1f - o.x) * width);
		float bt = Edge(bottomAnchor, p, 1, pos.y - o.y * height), tt = Edge(topAnchor, p, 1, pos.y + (1f - o.y) * height);
		width = Mathf.FloorToInt(rt - lt + 0.5f);
		height = Mathf.FloorToInt(tt - bt + 0.5f);
		transform.localPosition = new Vector3(Mathf.Round(Mathf.Lerp(lt, rt, o.x)), Mathf.Round(Mathf.Lerp(bt, tt, o.y)), pos.z);
	}

	// An anchored edge in the parent's space: the target's rectangle (or its position) blended by relative, plus absolute.
	static float Edge(AnchorPoint a, Transform space, int axis, float current)
	{
		if (a.target == null) return current;
		UIRect r = a.target.GetComponent<UIRect>();
		Vector3 min, max;
		if (r != null)
		{
			Vector3[] c = r.worldCorners;
			min = space != null ? space.InverseTransformPoint(c[0]) : c[0];
			max = space != null ? space.InverseTransformPoint(c[2]) : c[2];
		}
		else min = max = space != null ? space.InverseTransformPoint(a.target.position) : a.target.position;
		return Mathf.Lerp(min[axis], max[axis], a.relative) + a.absolute;
	}
}

public class UIBasicSprite : UIWidget
{
	public enum Type { Simple = 0, Sliced = 1, Filled = 3 }

	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected float mFillAmount = 1f;

	public Type type { get { return mType; } set { mType = value; } }
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }

	// The vertex-colour hook NGUI's geometry fill calls; the stand-in draws no geometry, so only the app's overrides remain.
	protected virtual void AddVertexColours(List<Color> cols, ref Color color, int x, int y) { cols.Add(color); }
}

public class UISprite : UIBasicSprite
{
	public string spriteName;
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UILabel : UIWidget
{
	string mText = "";
	public int overflowWidth;
	/// <summary>
	/// Null becomes empty, as in NGUI, but the setter here only stores the string; NGUI's also
	/// marks the label changed so the text is processed again.
	/// </summary>
	public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UIPanel : UIRect
{
	float mAlpha = 1f;
	public int depth;
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	// An unclipped panel spans the screen, measured in its UIRoot's units around the root.
	public override Vector3[] worldCorners
	{
		get
		{
			UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
			Transform t = root != null ? root.transform : transform;
			float s = root != null ? root.pixelSizeAdjustment : 1f, w = Screen.width * s * 0.5f, h = Screen.height * s * 0.5f;
			return new[] { t.TransformPoint(-w, -h, 0f), t.TransformPoint(-w, h, 0f), t.TransformPoint(w, h, 0f), t.TransformPoint(w, -h, 0f) };
		}
	}
}

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping { None = 0, SoftClip = 2 }
	public Material dynamicMaterial;
}

public class UISpriteData
{
	public string name = "Sprite";
}

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData s in spriteList) if (s.name == name) return s;
		return null;
	}
}

public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	// Flexible scaling, the only style the app's roots use: the screen's height kept between the minimum and maximum.
	public int minimumHeight = 320, maximumHeight = 1536;

	public int activeHeight => Mathf.RoundToInt(Mathf.Clamp(Mathf.Max(2, Screen.height), minimumHeight, maximumHeight));

	public float pixelSizeAdjustment => GetPixelSizeAdjustment(Screen.height);

	public float GetPixelSizeAdjustment(int height)
	{
		height = Mathf.Max(2, height);
		if (height < minimumHeight) return (float)minimumHeight / height;
		if (height > maximumHeight) return (float)maximumHeight / height;
		return 1f;
	}

	public static float GetPixelSizeAdjustment(GameObject go)
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(go);
		return root != null ? root.pixelSizeAdjustment : 1f;
	}

	public static void Broadcast(string funcName) { Broadcast(funcName, null); }

	public static void Broadcast(string funcName, object param)
	{
		foreach (UIRoot root in list.ToArray())
			if (root != null) root.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }
	void Start() { UpdateScale(); }
	void Update() { UpdateScale(); }

	void UpdateScale()
	{
		float size = 2f / activeHeight;
		if (transform.localScale.x != size) transform.localScale = new Vector3(size, size, size);
	}
}
