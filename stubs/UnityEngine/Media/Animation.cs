// Stand-in for Unity's animation: Animator driven by a placeholder state machine the host builds, legacy Animation, clips and their events.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum WrapMode { Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

	public class AnimationEvent
	{
		public string functionName = "", stringParameter = "";
		public float time, floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
		/// <summary>
		/// Picks one argument by precedence (object, non-empty string, non-zero int, non-zero
		/// float), so a zero or empty value goes out with no argument; Unity instead passes the
		/// parameter that matches the receiving method's signature.
		/// </summary>
		internal object Argument => objectReferenceParameter ?? (object)(stringParameter != "" ? stringParameter : intParameter != 0 ? intParameter : floatParameter != 0 ? floatParameter : null);
		// Sends the events whose time lies in (from, to] of the clip (time 0 counts when from is 0) to go's components.
		internal static void Fire(IEnumerable<AnimationEvent> events, GameObject go, float from, float to, float length, bool loop)
		{
			if (!loop) to = Math.Min(to, length);
			if (events == null || to <= from) return;
			foreach (var e in events)
				for (double k = loop && length > 0 ? Math.Floor(from / length) : 0; k * length + e.time <= to; k++)
				{
					double t = k * length + e.time;
					if (t > from || from == 0 && t == 0)
					{
						object a = e.Argument;
						// DontRequireReceiver keeps an event with no receiving method silent here,
						// where Unity logs an error that the event has no receiver.
						if (a == null) go.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
						else go.SendMessage(e.functionName, a, SendMessageOptions.DontRequireReceiver);
					}
					if (!loop || length <= 0) break;
				}
		}
	}

	public class AnimationClip : Object
	{
		public float length = 1;
		public WrapMode wrapMode;
	}

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		internal string name;
		public float normalizedTime, length;
		public bool IsName(string n) => name != null && (n == name || n == "Base Layer." + name);
		public int shortNameHash => Animator.StringToHash(name ?? "");
	}

	public struct AnimatorTransitionInfo
	{
		internal string name, path;
		public bool IsName(string n) => name != null && (n == name || n == path);
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		readonly HashSet<string> triggers = new HashSet<string>();
		AnimatorController.State cur, next;
		AnimatorController.Transition trans;
		float curTime, nextTime, transTime;
		public RuntimeAnimatorController runtimeAnimatorController;

		/// <summary>
		/// The hash comes from this stub's own loop, so its values are not the ones Unity returns
		/// for the same name.
		/// </summary>
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name) h = (h ^ c) * 16777619;
			return (int)h;
		}

		public void SetTrigger(string n) { triggers.Add(n); }
		public void ResetTrigger(string n) { triggers.Remove(n); }
		/// <summary>
		/// Any parameter name is stored, even one the controller does not declare, whereas Unity
		/// warns that the parameter does not exist.
		/// </summary>
		public void SetBool(string n, bool v) { values[n] = v ? 1 : 0; }
		public void SetInteger(string n, int v) { values[n] = v; }
		public void SetFloat(string n, float v) { values[n] = v; }
		float Get(string n) { return values.TryGetValue(n, out float v) ? v : 0; }

		AnimatorController Controller => runtimeAnimatorController as AnimatorController;
		AnimatorController.State Find(string n) { return Controller?.states.Find(s => s.name == n || "Base Layer." + s.name == n); }
		public void Play(string stateName)
		{
			var s = Find(stateName);
			if (s == null) { Debug.LogWarning("Animator.Play: state " + stateName + " could not be found"); return; }
			cur = s; curTime = 0; next = null; trans = null;
		}

		static AnimatorStateInfo Info(AnimatorController.State s, float t) =>
			s == null ? default : new AnimatorStateInfo { name = s.name, length = s.length, normalizedTime = s.length > 0 ? t / s.length : 1 };
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { Enter(); return Info(cur, curTime); }
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) { return Info(next, nextTime); }
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layer) =>
			trans == null ? default : new AnimatorTransitionInfo { name = trans.name ?? "", path = cur.name + " -> " + trans.to };
		public bool IsInTransition(int layer) { return trans != null; }

		void Enter()
		{
			if (cur == null && Controller != null) { cur = Find(Controller.defaultState) ?? (Controller.states.Count > 0 ? Controller.states[0] : null); curTime = 0; }
		}
		void Begin(AnimatorController.Transition t)
		{
			foreach (var c in t.conditions) if (c.mode == AnimatorController.Mode.If) triggers.Remove(c.parameter);
			next = Find(t.to); nextTime = 0; transTime = 0; trans = t;
			if (next == null) { trans = null; return; }
			if (t.duration <= 0) Finish();
		}
		void Finish() { cur = next; curTime = nextTime; next = null; trans = null; }
		bool Holds(AnimatorController.Condition c)
		{
			float v = Get(c.parameter);
			switch (c.mode)
			{
				case AnimatorController.Mode.If: return v != 0 || triggers.Contains(c.parameter);
				case AnimatorController.Mode.IfNot: return v == 0 && !triggers.Contains(c.parameter);
				case AnimatorController.Mode.Greater: return v > c.threshold;
				case AnimatorController.Mode.Less: return v < c.threshold;
				default: return v == c.threshold;
			}
		}

		// One frame of the state machine: advance time, fire the clip's events, take the first transition whose conditions hold.
		internal void Tick(float dt)
		{
			Enter();
			if (cur == null) return;
			if (trans != null)
			{
				float n0 = nextTime;
				nextTime += dt * next.speed; transTime += dt;
				curTime += dt * cur.speed;
				AnimationEvent.Fire(next.events, gameObject, n0, nextTime, next.length, next.loop);
				if (transTime >= trans.duration) Finish();
				return;
			}
			float t0 = curTime;
			curTime += dt * cur.speed;
			AnimationEvent.Fire(cur.events, gameObject, t0, curTime, cur.length, cur.loop);
			float norm = cur.length > 0 ? curTime / cur.length : 1;
			foreach (var t in Controller.transitions)
			{
				if (t.from != null && t.from != cur.name) continue;
				if (t.from == null && t.to == cur.name) continue;
				if ((t.hasExitTime || t.conditions.Count == 0) && norm < t.exitTime) continue;
				if (!t.conditions.TrueForAll(Holds)) continue;
				Begin(t);
				break;
			}
		}
	}

	[Serializable]
	class AnimationState
	{
		internal AnimationClip c;
		internal bool playing;
		internal string name;
		internal float time;
	}

	public class Animation : Behaviour
	{
		List<AnimationState> states = new List<AnimationState>();
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;

		public void AddClip(AnimationClip c, string newName) { states.RemoveAll(s => s.name == newName); states.Add(new AnimationState { c = c, name = newName }); }
		AnimationState Find(string n) => states.Find(s => s.name == n);
		public bool IsPlaying(string n) { var s = Find(n); return s != null && s.playing; }
		void OnEnable() { if (playAutomatically && !states.Exists(s => s.playing)) Play(); }
		public bool Play() { return clip is null ? false : Play(clip.name); }
		public bool Play(string n)
		{
			if (Find(n) == null && !(clip is null) && clip.name == n) AddClip(clip, n);
			var s = Find(n);
			if (s == null) return false;
			foreach (var o in states) o.playing = false;
			s.playing = true; s.time = 0;
			return true;
		}

		/// <summary>
		/// Only advances each state's time: no curves are sampled and no clip events are fired,
		/// unlike Unity's legacy Animation.
		/// </summary>
		internal void Tick(float dt)
		{
			foreach (var s in states.ToArray())
			{
				if (!s.playing) continue;
				s.time += dt;
				var w = s.c.wrapMode != WrapMode.Default ? s.c.wrapMode : wrapMode;
				bool loops = w == WrapMode.Loop || w == WrapMode.PingPong;
				if (!loops && s.time >= s.c.length) { if (w != WrapMode.ClampForever) { s.playing = false; s.time = 0; } }
			}
		}
	}
}

namespace UnityEngine.StandIn
{
	// The placeholder animator controller the host builds as data: states with a clip length, transitions on parameters, events.
	public class AnimatorController : RuntimeAnimatorController
	{
		public enum Mode { If, IfNot, Greater, Less, Equals }
		public class Condition { public string parameter; public Mode mode; public float threshold; }
		public class State
		{
			public string name;
			public float length = 1, speed = 1;
			public bool loop;
			public List<AnimationEvent> events = new List<AnimationEvent>();
		}
		// from == null is an Any State transition; exitTime is normalized and only waited for when hasExitTime (or no conditions).
		public class Transition
		{
			public string from, to, name;
			public bool hasExitTime;
			public float exitTime = 1, duration;
			public List<Condition> conditions = new List<Condition>();
		}
		public string defaultState;
		public List<State> states = new List<State>();
		public List<Transition> transitions = new List<Transition>();
	}
}
