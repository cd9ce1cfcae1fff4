// Stand-in for NGUI's UICamera: turns the host's gestures into NGUI events (OnPress, OnClick, OnDrag) on the object under them.
// Host-facing API (static; each gesture is queued and plays out in the input phase of the following frames, one after another;
// keep stepping the engine while StandInBusy):
//   StandInFind(name)              the topmost object of that name that a tap can reach, or null
//   StandInCanTap(go)              whether a tap can reach go: active, with an enabled collider, its widget visible
//   StandInTap(go)                 press go in one frame, release it in the next: OnPress(true), OnPress(false), OnClick
//   StandInHold(go, seconds)       press go and keep it pressed through the Update of the first frame past seconds of unscaled
//                                  time (so the app sees the whole hold), releasing it in the next frame
//   StandInTouch(screenPos)        tap at a screen position (pixels, origin bottom-left)
//   StandInDrag(from, to, seconds) press at from, move to to over seconds (OnDrag(delta) each frame once past 40 px), release
//   StandInPinch(centre, d1, d2, seconds) two fingers level about centre, d1 px apart, moving to d2 apart over seconds: a drag
//                                  of finger 0 (the left one) as above, with finger 1 mirrored about centre
//   StandInObjectAt(screenPos)     the object a touch there would reach: the topmost visible widget with an enabled collider, else fallThrough
//   StandInScreenPosition(go)      go's centre on the screen, as taps on it report in lastEventPosition
//   StandInBusy                    true while gestures are queued or playing
// StandInTap/Hold reach NGUI objects only. A gesture refused at its start (object gone, hidden or without an enabled collider,
// or every UICamera's useTouch and useMouse off) is dropped; a touch that reaches nothing still touches the screen.
// Touch, drag and pinch gestures also hold finger 0 and mouse button 0 in HostInput at their position, so Unity's Input sees the same finger.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

public class UICamera : MonoBehaviour
{
	public static List<UICamera> list = new List<UICamera>();
	public static GameObject fallThrough;
	public static Vector2 lastEventPosition;
	public static RaycastHit lastHit;

	public bool useMouse = true, useTouch = true, useKeyboard = true, useController = true;

	public static Camera mainCamera
	{
		get
		{
			foreach (UICamera c in list) if (c != null && c.enabled) return c.GetComponent<Camera>();
			return null;
		}
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	class Gesture
	{
		public GameObject target, pressed;
		public Vector2 from, to, last;
		public Vector2? pinchCentre;
		public float seconds, elapsed;
		public bool atPosition, began, dragging;
	}

	const float DragThreshold = 40f;
	static readonly Queue<Gesture> queue = new Queue<Gesture>();
	static Gesture active;

	public static bool StandInBusy => active != null || queue.Count > 0;

	static UICamera() { Engine.BeforeUpdate += Process; }

	public static GameObject StandInFind(string name)
	{
		GameObject best = null;
		foreach (Collider c in Object.FindObjectsOfType<Collider>())
			if (c.gameObject.name == name && StandInCanTap(c.gameObject) && (best == null || RaycastDepth(c.gameObject) > RaycastDepth(best))) best = c.gameObject;
		return best;
	}

	public static void StandInTap(GameObject go) { StandInHold(go, 0f); }
	public static void StandInHold(GameObject go, float seconds) { queue.Enqueue(new Gesture { target = go, seconds = seconds }); }
	public static void StandInTouch(Vector2 screenPos) { StandInDrag(screenPos, screenPos, 0f); }
	public static void StandInDrag(Vector2 from, Vector2 to, float seconds) { queue.Enqueue(new Gesture { atPosition = true, from = from, to = to, seconds = seconds }); }
	public static void StandInPinch(Vector2 centre, float d1, float d2, float seconds) =>
		queue.Enqueue(new Gesture { atPosition = true, from = centre - new Vector2(d1 / 2f, 0f), to = centre - new Vector2(d2 / 2f, 0f), seconds = seconds, pinchCentre = centre });

	public static GameObject StandInObjectAt(Vector2 screenPos)
	{
		GameObject best = null;
		int bestDepth = int.MinValue;
		foreach (Collider c in Object.FindObjectsOfType<Collider>())
		{
			GameObject go = c.gameObject;
			if (!StandInCanTap(go)) continue;
			Vector3[] q = Corners(go);
			if (q == null || !Inside(q, screenPos)) continue;
			int d = RaycastDepth(go);
			if (d > bestDepth) { best = go; bestDepth = d; }
		}
		return best ?? fallThrough;
	}

	public static Vector2 StandInScreenPosition(GameObject go)
	{
		Vector3[] q = Corners(go);
		return q != null ? (Vector2)((q[0] + q[2]) * 0.5f) : ToScreen(go, go.transform.position);
	}

	static void Process()
	{
		if (active == null)
		{
			if (queue.Count == 0) return;
			active = queue.Dequeue();
		}
		Gesture g = active;
		if (!g.began) { Begin(g); return; }
		g.elapsed += RealTime.deltaTime;
		Vector2 pos = g.atPosition ? Vector2.Lerp(g.from, g.to, g.seconds > 0f ? Mathf.Clamp01(g.elapsed / g.seconds) : 1f) : g.last;
		if (g.atPosition && pos != g.last)
		{
			Vector2 delta = pos - g.last;
			Point(g, pos, true);
			if (!g.dragging && (pos - g.from).magnitude > DragThreshold) { g.dragging = true; delta = pos - g.from; }
			if (g.dragging) Notify(g.pressed, "OnDrag", delta);
		}
		if (g.elapsed < g.seconds + (g.seconds > 0f ? RealTime.deltaTime * 1.5f : 0f)) return;
		active = null;
		Point(g, pos, false);
		Notify(g.pressed, "OnPress", false);
		GameObject under = g.atPosition ? StandInObjectAt(pos) : g.pressed;
		if (!g.dragging && under == g.pressed) Notify(g.pressed, "OnClick", null);
	}

	static void Begin(Gesture g)
	{
		bool inputOn = list.Count == 0;
		foreach (UICamera c in list) inputOn |= c.useTouch || c.useMouse;
		g.pressed = g.atPosition ? StandInObjectAt(g.from) : g.target;
		if (!inputOn || (!g.atPosition && !StandInCanTap(g.pressed))) { active = null; return; }
		g.began = true;
		Point(g, g.atPosition ? g.from : StandInScreenPosition(g.pressed), true);
		Notify(g.pressed, "OnPress", true);
	}

	// Moves the gesture's point: the event position, the hit under it and, for positional gestures, the host's finger and mouse.
	static void Point(Gesture g, Vector2 pos, bool down)
	{
		g.last = lastEventPosition = pos;
		GameObject hit = g.atPosition ? StandInObjectAt(pos) : g.pressed;
		lastHit = HitOn(hit != null && hit != fallThrough ? hit.GetComponent<Collider>() : null);
		if (!g.atPosition) return;
		if (down) HostInput.Fingers[0] = pos;
		else HostInput.Fingers.Remove(0);
		if (g.pinchCentre is Vector2 c && down) HostInput.Fingers[1] = 2f * c - pos;
		else HostInput.Fingers.Remove(1);
		HostInput.MouseButtons[0] = down;
		HostInput.MousePosition = pos;
	}

	static RaycastHit HitOn(Collider c)
	{
		object hit = new RaycastHit();
		typeof(RaycastHit).GetProperty("collider").SetValue(hit, c);
		return (RaycastHit)hit;
	}

	static void Notify(GameObject go, string funcName, object obj)
	{
		if (go && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// NGUI's raycast reaches active objects with an enabled collider whose widget is visible (or, without a widget, whose UI rectangle's alpha is not zero).
	public static bool StandInCanTap(GameObject go)
	{
		if (!go || !go.activeInHierarchy) return false;
		Collider c = go.GetComponent<Collider>();
		if (c == null || !c.enabled) return false;
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null) return w.isVisible;
		UIRect r = NGUITools.FindInParents<UIRect>(go);
		return r != null && r.finalAlpha >= 0.001f;
	}

	static int RaycastDepth(GameObject go)
	{
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null) return w.raycastDepth;
		int depth = int.MaxValue;
		foreach (UIWidget c in go.GetComponentsInChildren<UIWidget>()) if (c.enabled) depth = Mathf.Min(depth, c.raycastDepth);
		return depth == int.MaxValue ? 0 : depth;
	}

	// The object's touchable quad on the screen: its widget's rectangle, else its box collider's.
	static Vector3[] Corners(GameObject go)
	{
		Vector3[] q;
		UIWidget w = go.GetComponent<UIWidget>();
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (w != null) q = w.worldCorners;
		else if (box != null)
		{
			Vector3 a = box.center - box.size * 0.5f, b = box.center + box.size * 0.5f;
			Transform t = go.transform;
			q = new[] { t.TransformPoint(a.x, a.y, 0f), t.TransformPoint(a.x, b.y, 0f), t.TransformPoint(b.x, b.y, 0f), t.TransformPoint(b.x, a.y, 0f) };
		}
		else return null;
		for (int i = 0; i < 4; ++i) q[i] = ToScreen(go, q[i]);
		return q;
	}

	// The UI camera looks at its UIRoot's origin: root units times Screen.height / activeHeight are pixels from the screen's centre.
	static Vector2 ToScreen(GameObject go, Vector3 world)
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(go);
		Vector3 p = root != null ? root.transform.InverseTransformPoint(world) * (Screen.height / (float)root.activeHeight) : world;
		return new Vector2(Screen.width * 0.5f + p.x, Screen.height * 0.5f + p.y);
	}

	static bool Inside(Vector3[] q, Vector2 p)
	{
		bool pos = false, neg = false;
		for (int i = 0; i < 4; ++i)
		{
			Vector2 a = q[i], b = q[(i + 1) % 4];
			float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
			pos |= cross > 0f;
			neg |= cross < 0f;
		}
		return !(pos && neg);
	}
}
