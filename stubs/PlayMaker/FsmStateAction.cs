// Stand-in for PlayMaker's FsmStateAction, ComponentAction and ActionHelpers: the base of every action.
using System;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class FsmStateAction
	{
		// PlayMaker resets an action once when it is created, and loading never leaves a variable
		// field null (an unset one is "None"); the fields the creator then sets override both.
		protected FsmStateAction()
		{
			Prepare(null);
			Reset();
			Prepare(null);
		}

		public Fsm Fsm { get; private set; }
		public GameObject Owner => Fsm?.GameObject;
		public bool Finished { get; internal set; }

		public virtual void Reset() { }
		public virtual void OnEnter() { }
		public virtual void OnUpdate() { }
		public virtual void OnExit() { }

		/// <summary>
		/// Only sets the flag; the Fsm raises FINISHED after the current OnEnter or OnUpdate pass
		/// returns, while PlayMaker's Finish also marks the action inactive and tells its state.
		/// </summary>
		public void Finish() => Finished = true;

		public void LogError(string text) => Debug.LogError((Fsm != null ? Fsm.Name + " : " + Fsm.ActiveStateName : "") + " : " + GetType().Name + " : " + text);

		// Fills null variable fields with None variables and, given an Fsm, binds named ones to its variables.
		internal void Prepare(Fsm fsm)
		{
			if (fsm != null)
			{
				Fsm = fsm;
			}
			foreach (FieldInfo f in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type t = f.FieldType;
				object v = f.GetValue(this);
				if (typeof(NamedVariable).IsAssignableFrom(t))
				{
					f.SetValue(this, Bind(fsm, (NamedVariable)v, t));
				}
				else if (t.IsArray && typeof(NamedVariable).IsAssignableFrom(t.GetElementType()))
				{
					Array a = (Array)v ?? Array.CreateInstance(t.GetElementType(), 0);
					for (int i = 0; i < a.Length; i++)
					{
						a.SetValue(Bind(fsm, (NamedVariable)a.GetValue(i), t.GetElementType()), i);
					}
					f.SetValue(this, a);
				}
				else if (t == typeof(FsmOwnerDefault))
				{
					FsmOwnerDefault o = (FsmOwnerDefault)v ?? new FsmOwnerDefault();
					o.GameObject = (FsmGameObject)Bind(fsm, o.GameObject, typeof(FsmGameObject));
					f.SetValue(this, o);
				}
				else if (t == typeof(FsmVar))
				{
					FsmVar o = (FsmVar)v ?? new FsmVar();
					if (o.NamedVar != null)
					{
						o.NamedVar = Bind(fsm, o.NamedVar, typeof(NamedVariable));
					}
					f.SetValue(this, o);
				}
			}
		}

		static NamedVariable Bind(Fsm fsm, NamedVariable v, Type type)
		{
			if (v == null)
			{
				v = (NamedVariable)Activator.CreateInstance(type);
				v.UseVariable = true;
				return v;
			}
			NamedVariable found = fsm?.Resolve(v);
			return found != null && type.IsInstanceOfType(found) ? found : v;
		}
	}

	public abstract class ComponentAction<T> : FsmStateAction where T : Component
	{
		protected GameObject cachedGameObject;
		protected T cachedComponent;

		protected Renderer renderer => cachedComponent as Renderer;

		protected bool UpdateCache(GameObject go)
		{
			if (go == null)
			{
				return false;
			}
			if (cachedComponent == null || cachedGameObject != go)
			{
				cachedGameObject = go;
				cachedComponent = go.GetComponent<T>();
				if (cachedComponent == null)
				{
					Debug.LogWarning("Missing component: " + typeof(T).FullName + " on: " + go.name);
				}
			}
			return cachedComponent != null;
		}
	}

	public static class ActionHelpers
	{
		public static int LayerArrayToLayerMask(FsmInt[] layers, bool invert)
		{
			int mask = 0;
			foreach (FsmInt layer in layers)
			{
				mask |= 1 << layer.Value;
			}
			if (invert)
			{
				mask = ~mask;
			}
			return mask == 0 ? Physics.DefaultRaycastLayers : mask;
		}
	}
}
