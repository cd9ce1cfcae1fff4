// Stand-in for Unity's 3D physics: colliders as world-space boxes, raycasts, rigidbodies moved by velocity and gravity,
// trigger/collision messages by Unity's rules and OnMouse events from a ray at the mouse.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider { get; internal set; }
		/// <summary>
		/// This is always the collider's own transform. Unity gives the transform of the hit
		/// collider's Rigidbody when it has one, so a hit on a child collider of a body reports the
		/// body's object there.
		/// </summary>
		public Transform transform => collider is null ? null : collider.transform;
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger;
		internal Rigidbody Body => GetComponentInParent<Rigidbody>();
		internal virtual Bounds Local => new Bounds(Vector3.zero, Vector3.one);
		public Bounds bounds => Physics.WorldBounds(transform, Local);
		internal bool Live => enabled && gameObject.activeInHierarchy;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		internal override Bounds Local => new Bounds(center, size);
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		/// <summary>
		/// The sphere is treated as its bounding cube (radius 0.5 gives a 1×1×1 box), so rays and
		/// contacts reach its corners, where Unity uses the true sphere.
		/// </summary>
		internal override Bounds Local => new Bounds(center, Vector3.one * radius * 2);
	}

	public class Rigidbody : Component
	{
		internal Vector3 force;
		internal Vector3? movePos;
		internal Quaternion? moveRot;
		public Vector3 velocity;
		public bool useGravity = true, isKinematic;

		// A force (mass 1) acts over the next fixed step.
		public void AddForce(Vector3 f) { force += f; }
		public void MovePosition(Vector3 p) { movePos = p; }
		public void MoveRotation(Quaternion r) { moveRot = r; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		// The axis-aligned world box around a local box carried by the transform.
		internal static Bounds WorldBounds(Transform t, Bounds local)
		{
			// A rotated collider widens to the axis-aligned box around it. A unit cube turned 45°
			// about y spans about 1.41 on x and z (0.707 per half), where Unity keeps the turned
			// box.
			var m = t.localToWorldMatrix;
			Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents, r = Vector3.zero;
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					r[i] += Math.Abs(m[i, j]) * e[j];
			return new Bounds(c, r * 2);
		}

		static List<Collider> Colliders()
		{
			var r = new List<Collider>();
			foreach (var c in Object.FindObjectsOfType<Collider>()) if (c.enabled) r.Add(c);
			return r;
		}

		static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = new List<RaycastHit>();
			foreach (var c in Colliders())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				var b = c.bounds;
				if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float d) || d > maxDistance) continue;
				Vector3 p = ray.GetPoint(d), n = Vector3.zero;
				float best = float.MaxValue;
				for (int i = 0; i < 3; i++)
				{
					float lo = Math.Abs(p[i] - b.min[i]), hi = Math.Abs(p[i] - b.max[i]);
					if (lo < best) { best = lo; n = Vector3.zero; n[i] = -1; }
					if (hi < best) { best = hi; n = Vector3.zero; n[i] = 1; }
				}
				hits.Add(new RaycastHit { point = p, normal = n, distance = d, collider = c });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var all = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = all.Length > 0 ? all[0] : default;
			return all.Length > 0;
		}
		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Raycast(ray, out _, maxDistance, layerMask); }
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(start, end - start), out _, (end - start).magnitude, layerMask);
		}

		[ModuleInitializer]
		internal static void Subscribe()
		{
			Engine.AfterFixedUpdate += Step;
			Engine.BeforeUpdate += MouseEvents;
			Engine.BeforeUpdate += NavigationStep;
		}

		static readonly Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

		// One fixed step: integrate bodies, push them out of solid colliders, then send the contact messages.
		static void Step()
		{
			float dt = Time.fixedDeltaTime;
			var bodies = Object.FindObjectsOfType<Rigidbody>();
			foreach (var rb in bodies)
			{
				if (rb.movePos.HasValue) { rb.transform.position = rb.movePos.Value; rb.movePos = null; }
				if (rb.moveRot.HasValue) { rb.transform.rotation = rb.moveRot.Value; rb.moveRot = null; }
				if (!rb.isKinematic)
				{
					rb.velocity += (rb.force + (rb.useGravity ? gravity : Vector3.zero)) * dt;
					rb.transform.position += rb.velocity * dt;
				}
				rb.force = Vector3.zero;
			}
			var all = Colliders().ConvertAll(c => (c, body: c.Body, box: c.bounds));
			var now = new Dictionary<(Collider, Collider), bool>();
			foreach (var (a, ra, ba) in all)
			{
				if (ra is null) continue;
				foreach (var (b, rb, bb) in all)
				{
					if (a == b || rb == ra || !(rb is null) && now.ContainsKey((b, a)) || !ba.Intersects(bb)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && ra.isKinematic && (rb is null || rb.isKinematic)) continue;
					if (!trigger && !ra.isKinematic) PushOut(ra, ba, bb);
					else if (!trigger) PushOut(rb, bb, ba);
					now[(a, b)] = trigger;
				}
			}
			foreach (var kv in now)
			{
				var (a, b) = kv.Key;
				string stage = touching.ContainsKey(kv.Key) ? "Stay" : "Enter";
				Contact(a, b, kv.Value, stage);
			}
			foreach (var kv in touching)
				if (!now.ContainsKey(kv.Key) && kv.Key.Item1 && kv.Key.Item2 && kv.Key.Item1.Live && kv.Key.Item2.Live) Contact(kv.Key.Item1, kv.Key.Item2, kv.Value, "Exit");
			touching.Clear();
			foreach (var kv in now) touching[kv.Key] = kv.Value;
		}

		// Moves the body out of the other box along the axis of least overlap and stops its motion into it.
		static void PushOut(Rigidbody body, Bounds a, Bounds b)
		{
			int axis = 0; float depth = float.MaxValue, sign = 1;
			for (int i = 0; i < 3; i++)
			{
				float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
				if (up < depth) { depth = up; axis = i; sign = 1; }
				if (down < depth) { depth = down; axis = i; sign = -1; }
			}
			if (depth <= 1e-5f) return;
			var d = Vector3.zero; d[axis] = sign * depth;
			body.transform.position += d;
			var v = body.velocity;
			if (v[axis] * sign < 0) { v[axis] = 0; body.velocity = v; }
		}

		static void Contact(Collider a, Collider b, bool trigger, string stage)
		{
			if (trigger)
			{
				Deliver(a, "OnTrigger" + stage, b);
				Deliver(b, "OnTrigger" + stage, a);
				return;
			}
			Vector3 p = a.bounds.ClosestPoint(b.bounds.center), n = (a.bounds.center - b.bounds.center).normalized;
			Deliver(a, "OnCollision" + stage, new Collision { collider = b, contacts = new[] { new ContactPoint { point = p, normal = n, thisCollider = a, otherCollider = b } } });
			Deliver(b, "OnCollision" + stage, new Collision { collider = a, contacts = new[] { new ContactPoint { point = p, normal = -n, thisCollider = b, otherCollider = a } } });
		}

		// Unity sends contact messages to the collider's object and its rigidbody's object, disabled scripts included.
		static void Deliver(Collider c, string message, object arg)
		{
			if (!c) return;
			var targets = new List<GameObject> { c.gameObject };
			var rb = c.Body;
			if (!(rb is null) && rb.gameObject != c.gameObject) targets.Add(rb.gameObject);
			foreach (var go in targets) Send(go, message, arg);
		}
		static void Send(GameObject go, string message, object arg) { if (go) Messages.Send(go, message, arg); }

		static GameObject over, pressed;
		// OnMouseEnter/Over/Exit/Down/Drag/Up/UpAsButton for the collider under the mouse, seen from Camera.main.
		static void MouseEvents()
		{
			var cam = Camera.main;
			GameObject hit = null;
			if (cam != null && Raycast(cam.ScreenPointToRay(Input.mousePosition), out var h, cam.farClipPlane, cam.cullingMask & DefaultRaycastLayers))
				hit = h.collider.gameObject;
			if (hit != over)
			{
				if (over) Send(over, "OnMouseExit", null);
				if (hit) Send(hit, "OnMouseEnter", null);
				over = hit;
			}
			if (hit) Send(hit, "OnMouseOver", null);
			if (Input.GetMouseButtonDown(0) && hit) { pressed = hit; Send(hit, "OnMouseDown", null); }
			else if (pressed && Input.GetMouseButton(0)) Send(pressed, "OnMouseDrag", null);
			if (pressed && Input.GetMouseButtonUp(0))
			{
				var p = pressed;
				pressed = null;
				Send(p, "OnMouseUp", null);
				if (p == hit) Send(p, "OnMouseUpAsButton", null);
			}
		}

		static void NavigationStep()
		{
			foreach (var a in Object.FindObjectsOfType<AI.NavMeshAgent>()) if (a.enabled) a.Move(Time.deltaTime);
		}
	}
}

namespace UnityEngine.AI
{
	// Stand-in for Unity's NavMeshAgent: walks straight toward its destination at its speed, turning to face it.
	public class NavMeshAgent : Behaviour
	{
		Vector3? dest;
		public float speed = 3.5f, angularSpeed = 120;
		public bool SetDestination(Vector3 target) { dest = target; return true; }

		internal void Move(float dt)
		{
			if (!dest.HasValue) return;
			Vector3 to = dest.Value - transform.position;
			// The agent moves at full speed from the first frame, does not slow near the
			// destination and follows no mesh. Unity's agent accelerates (acceleration 8 by
			// default) and brakes on arrival while autoBraking is on.
			transform.position = Vector3.MoveTowards(transform.position, dest.Value, speed * dt);
			var flat = new Vector3(to.x, 0, to.z);
			if (flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
		}
	}
}
