// Stand-in for PlayMaker's Fsm: states of actions, transitions on events, variables, and the builder the host uses.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public class FsmEvent
	{
		public string Name { get; private set; }

		public FsmEvent(string name) { Name = name; }
	}

	// Data that goes with the event being sent; PlayMaker keeps one shared instance.
	public class FsmEventData
	{
		public float FloatData;
		public Vector2 Vector2Data;
		public Texture TextureData;
	}

	[Serializable]
	public class FsmTransition
	{
		public string EventName;
		public string ToState;
	}

	// An action as a prefab holds it: its type and public field values (which Instantiate deep-copies).
	[Serializable]
	class ActionData
	{
		public Type Type;
		public string[] Names;
		public object[] Values;

		public ActionData(FsmStateAction action)
		{
			Type = action.GetType();
			FieldInfo[] fields = Type.GetFields(BindingFlags.Public | BindingFlags.Instance);
			Names = Array.ConvertAll(fields, f => f.Name);
			Values = Array.ConvertAll(fields, f => f.GetValue(action));
		}

		public FsmStateAction Create()
		{
			FsmStateAction action = (FsmStateAction)Activator.CreateInstance(Type);
			for (int i = 0; i < Names.Length; i++)
			{
				Type.GetField(Names[i]).SetValue(action, Values[i]);
			}
			return action;
		}
	}

	[Serializable]
	public class FsmState
	{
		public string Name;
		public List<FsmTransition> Transitions = new List<FsmTransition>();
		internal List<ActionData> ActionData = new List<ActionData>();
		internal FsmStateAction[] Actions = new FsmStateAction[0];

		public FsmState AddTransition(string eventName, string toState)
		{
			Transitions.Add(new FsmTransition { EventName = eventName, ToState = toState });
			return this;
		}
	}

	[Serializable]
	public class Fsm
	{
		const string FinishedEvent = "FINISHED";
		const int MaxLoopCount = 1000;

		public static FsmEventData EventData { get; set; } = new FsmEventData();

		public string Name = "FSM";
		public string StartState;
		List<FsmState> states = new List<FsmState>();
		List<FsmTransition> globalTransitions = new List<FsmTransition>();
		List<NamedVariable> variables = new List<NamedVariable>();

		FsmState activeState, pendingState;
		bool busy, stateFinished;

		public MonoBehaviour Owner { get; private set; }
		public GameObject GameObject => Owner != null ? Owner.gameObject : null;
		public RaycastHit RaycastHitInfo { get; set; }
		public string ActiveStateName => activeState?.Name;

		// Builder: the actions are taken as configured now; the first state added is the start
		// state unless StartState names another.
		public FsmState AddState(string name, params FsmStateAction[] actions)
		{
			FsmState state = new FsmState { Name = name };
			state.ActionData.AddRange(Array.ConvertAll(actions, a => new ActionData(a)));
			states.Add(state);
			StartState ??= name;
			return state;
		}

		public Fsm AddGlobalTransition(string eventName, string toState)
		{
			globalTransitions.Add(new FsmTransition { EventName = eventName, ToState = toState });
			return this;
		}

		public T AddVariable<T>(T variable) where T : NamedVariable
		{
			variable.UseVariable = true;
			variables.Add(variable);
			return variable;
		}

		public NamedVariable GetVariable(string name) => variables.Find(v => v.Name == name);

		internal NamedVariable Resolve(NamedVariable v)
		{
			if (!v.UseVariable || string.IsNullOrEmpty(v.Name))
			{
				return v;
			}
			NamedVariable found = GetVariable(v.Name);
			if (found == null)
			{
				variables.Add(found = v);
			}
			return found;
		}

		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
		{
			if (ownerDefault == null)
			{
				return null;
			}
			return ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner ? GameObject : ownerDefault.GameObject.Value;
		}

		public void Event(FsmEvent fsmEvent)
		{
			if (fsmEvent != null)
			{
				Event(fsmEvent.Name);
			}
		}

		// Follows the active state's transition for the event, else a global one; a state
		// switch asked for inside an action waits until that action returns.
		public void Event(string eventName)
		{
			if (activeState == null || string.IsNullOrEmpty(eventName))
			{
				return;
			}
			FsmTransition t = activeState.Transitions.Find(x => x.EventName == eventName) ?? globalTransitions.Find(x => x.EventName == eventName);
			if (t == null)
			{
				return;
			}
			FsmState target = Find(t.ToState);
			if (target == null)
			{
				Debug.LogError(Name + " : no state named " + t.ToState);
				return;
			}
			pendingState = target;
			if (!busy)
			{
				SwitchTo(target);
			}
		}

		// Clears run state copied from a running original by Instantiate.
		internal void Clear()
		{
			activeState = pendingState = null;
			busy = false;
		}

		// Makes this FSM's own action instances from the data and binds their variables.
		internal void Init(MonoBehaviour owner)
		{
			Owner = owner;
			foreach (FsmState s in states)
			{
				s.Actions = s.ActionData.ConvertAll(d => d.Create()).ToArray();
				foreach (FsmStateAction a in s.Actions)
				{
					a.Prepare(this);
				}
			}
		}

		internal void Start()
		{
			Clear();
			SwitchTo(Find(StartState));
		}

		internal void Stop()
		{
			busy = true;
			if (activeState != null)
			{
				foreach (FsmStateAction a in activeState.Actions)
				{
					a.OnExit();
				}
			}
			Clear();
		}

		internal void Update()
		{
			if (activeState == null || busy)
			{
				return;
			}
			busy = true;
			foreach (FsmStateAction a in activeState.Actions)
			{
				if (!a.Finished)
				{
					a.OnUpdate();
				}
				if (pendingState != null)
				{
					break;
				}
			}
			CheckFinished();
			busy = false;
			if (pendingState != null)
			{
				SwitchTo(pendingState);
			}
		}

		FsmState Find(string name) => states.Find(s => s.Name == name);

		void SwitchTo(FsmState state)
		{
			busy = true;
			for (int loops = 0; state != null; loops++)
			{
				if (loops == MaxLoopCount)
				{
					Debug.LogError(Name + " : loop count exceeded " + MaxLoopCount + " entering " + state.Name);
					break;
				}
				if (activeState != null)
				{
					foreach (FsmStateAction a in activeState.Actions)
					{
						a.OnExit();
					}
				}
				activeState = state;
				pendingState = null;
				stateFinished = false;
				foreach (FsmStateAction a in state.Actions)
				{
					a.Finished = false;
				}
				foreach (FsmStateAction a in state.Actions)
				{
					a.OnEnter();
					if (pendingState != null)
					{
						break;
					}
				}
				CheckFinished();
				state = pendingState;
			}
			pendingState = null;
			busy = false;
		}

		// Raises FINISHED once when every action of the active state has finished.
		void CheckFinished()
		{
			if (pendingState == null && !stateFinished && Array.TrueForAll(activeState.Actions, a => a.Finished))
			{
				stateFinished = true;
				Event(FinishedEvent);
			}
		}
	}
}
