// Stand-in for NGUI's layout: UIGrid (fixed cells), UITable (cells sized by their widgets) and UICenterOnChild.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }
	public delegate void OnReposition();

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f, cellHeight = 200f;
	public bool hideInactive;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public OnReposition onReposition;

	public bool repositionNow { set { if (value) enabled = true; } }

	void Start() { Reposition(); enabled = false; }
	void Update() { Reposition(); enabled = false; }

	// Children in sibling order fill lines of maxPerLine cells going right (or down) from the top-left, then shift by the pivot.
	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform) if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		int x = 0, y = 0, maxX = 0, maxY = 0;
		Vector3[] pos = new Vector3[list.Count];
		for (int i = 0; i < list.Count; ++i)
		{
			float z = list[i].localPosition.z;
			pos[i] = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
		Vector2 po = NGUIMath.GetPivotOffset(pivot);
		int across = arrangement == Arrangement.Horizontal ? maxX : maxY, down = arrangement == Arrangement.Horizontal ? maxY : maxX;
		float fx = Mathf.Lerp(0f, across * cellWidth, po.x), fy = Mathf.Lerp(-down * cellHeight, 0f, po.y);
		for (int i = 0; i < list.Count; ++i) list[i].localPosition = new Vector3(pos[i].x - fx, pos[i].y - fy, pos[i].z);
		onReposition?.Invoke();
	}
}

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();

	public int columns;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;
	public OnReposition onReposition;

	public bool repositionNow { set { if (value) enabled = true; } }

	void Start() { Reposition(); enabled = false; }
	void LateUpdate() { Reposition(); enabled = false; }

	// Rows go down from the top-left; each column is as wide as its widest cell, each row as tall as its tallest.
	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform) if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		int cols = columns > 0 ? list.Count / columns + 1 : 1, rows = columns > 0 ? columns : list.Count;
		Bounds[,] bounds = new Bounds[cols, rows];
		Bounds[] byColumn = new Bounds[rows], byRow = new Bounds[cols];
		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, t, !hideInactive);
			b.SetMinMax(Vector3.Scale(b.min, t.localScale), Vector3.Scale(b.max, t.localScale));
			bounds[y, x] = b;
			byColumn[x].Encapsulate(b);
			byRow[y].Encapsulate(b);
			if (++x >= columns && columns > 0) { x = 0; ++y; }
		}
		x = 0; y = 0;
		float xOffset = 0f, yOffset = 0f;
		foreach (Transform t in list)
		{
			Bounds b = bounds[y, x];
			t.localPosition = new Vector3(xOffset + b.extents.x - b.center.x + padding.x, -yOffset - b.extents.y - b.center.y - padding.y, t.localPosition.z);
			xOffset += byColumn[x].size.x + padding.x * 2f;
			if (++x >= columns && columns > 0) { x = 0; ++y; xOffset = 0f; yOffset += byRow[y - 1].size.y + padding.y * 2f; }
		}
		onReposition?.Invoke();
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnFinished();

	public OnFinished onFinished;
	public GameObject centeredObject { get; private set; }

	// Moves this object (the scrolled content) at once so that target sits at its panel's centre, then reports it finished.
	public void CenterOn(Transform target)
	{
		if (target == null) return;
		Transform space = transform.parent;
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		Vector3 centre = panel != null ? panel.transform.position : space != null ? space.position : Vector3.zero;
		Vector3 offset = space != null ? space.InverseTransformPoint(target.position) - space.InverseTransformPoint(centre) : target.position - centre;
		offset.z = 0f;
		// NGUI's own UICenterOnChild springs the scroll view's panel toward the target over
		// several frames and calls onFinished only when that spring stops. This stub instead
		// shifts this object in one step and calls onFinished straight away, so it moves no panel
		// or scroll view.
		transform.localPosition -= offset;
		centeredObject = target.gameObject;
		onFinished?.Invoke();
	}
}
