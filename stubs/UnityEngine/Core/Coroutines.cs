// Stand-in for Unity's coroutine scheduler and yield instructions and message dispatch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitOn;
		internal double waitUntil;
		internal int waitFrame;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	static class Coroutines
	{
		static readonly List<Coroutine> all = new List<Coroutine>();
		enum Phase { Update, Fixed, EndOfFrame }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the game object '{owner?.name}' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, methodName = name };
			c.stack.Push(routine);
			all.Add(c);
			Advance(c);
			return c;
		}

		static bool Alive(Coroutine c) => !c.done && c.owner != null && c.owner.gameObject.activeInHierarchy;

		static void Advance(Coroutine c)
		{
			while (c.stack.Count > 0)
			{
				if (!Alive(c)) { Finish(c); return; }
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(c); return; }
				if (c.done) return;
				if (!more) { c.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
				c.waitOn = y;
				c.waitFrame = Time.frameCount;
				if (y is WaitForSeconds w) c.waitUntil = Time.timeAsDouble + w.seconds;
				return;
			}
			Finish(c);
		}

		static void Finish(Coroutine c)
		{
			if (c.done) return;
			c.done = true; c.stack.Clear(); c.waitOn = null; all.Remove(c);
			foreach (Coroutine w in all.Where(w => w.waitOn == c).ToArray()) if (!w.done && Alive(w)) Advance(w);
		}

		static bool Ready(Coroutine c, Phase phase)
		{
			object w = c.waitOn;
			if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
			if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
			if (phase != Phase.Update || Time.frameCount <= c.waitFrame) return false;
			switch (w)
			{
				case null: return true;
				case WaitForSeconds _: return Time.timeAsDouble >= c.waitUntil - 1e-6;
				case Coroutine other: return other.done;
				case CustomYieldInstruction cy: return !cy.keepWaiting;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		static void Run(Phase phase)
		{
			foreach (Coroutine c in all.ToArray())
			{
				if (c.done) continue;
				if (!Alive(c)) { Finish(c); continue; }
				if (Ready(c, phase)) Advance(c);
			}
		}
		internal static void RunUpdate() { Run(Phase.Update); }
		internal static void RunFixed() { Run(Phase.Fixed); }
		internal static void RunEndOfFrame() { Run(Phase.EndOfFrame); }

		internal static void Stop(MonoBehaviour owner, string name) { foreach (Coroutine c in all.Where(c => c.owner == (object)owner && c.methodName == name).ToArray()) Finish(c); }
		internal static void Stop(MonoBehaviour owner, Coroutine co) { if (co != null && co.owner == (object)owner) Finish(co); }
		internal static void StopAll(MonoBehaviour owner) { foreach (Coroutine c in all.Where(c => c.owner == (object)owner).ToArray()) Finish(c); }
		internal static void StopAll(GameObject go) { foreach (Coroutine c in all.Where(c => c.owner.go == go).ToArray()) Finish(c); }
		internal static void Clear() { all.Clear(); }
	}

	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static MethodInfo Find(Type t, string name, object arg, bool withArg)
		{
			if (!cache.TryGetValue((t, name), out MethodInfo[] ms))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
					list.AddRange(b.GetMethods(Flags).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
				cache[(t, name)] = ms = list.ToArray();
			}
			MethodInfo none = ms.FirstOrDefault(m => m.GetParameters().Length == 0);
			if (arg == null && none != null) return none;
			foreach (MethodInfo m in ms)
			{
				Type pt = m.GetParameters().Length == 1 ? m.GetParameters()[0].ParameterType : null;
				if (pt != null && (arg == null ? withArg : pt.IsInstanceOfType(arg))) return m;
			}
			if (none != null) return none;
			return null;
		}

		internal static object Invoke(object target, string name, object arg, bool withArg)
		{
			MethodInfo m = Find(target.GetType(), name, arg, withArg);
			if (m == null) return null;
			object[] args = m.GetParameters().Length == 0 ? null : new[] { arg ?? DefaultOf(m.GetParameters()[0].ParameterType) };
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}
		static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

		internal static bool Send(GameObject go, string name, object arg)
		{
			bool any = false;
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed || !(c is MonoBehaviour mb)) continue;
				MethodInfo m = Find(c.GetType(), name, arg, true);
				if (m == null) continue;
				any = true;
				object r = Invoke(c, name, arg, true);
				if (r is IEnumerator e && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
			}
			return any;
		}
	}
}
