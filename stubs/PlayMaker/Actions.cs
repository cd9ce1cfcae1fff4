// Stand-in for PlayMaker's built-in actions that the page FSMs use beside the app's own: Call Method, Get Property,
// Get Event Info, Wait, Broadcast Event and Send Message, with the fields those FSMs set.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	// Calls a public method of the object by name with the values given, keeping what it returns.
	public sealed class CallMethod : FsmStateAction
	{
		public FsmObject behaviour;
		public string methodName;
		public NamedVariable[] parameters;
		public FsmVar storeResult;

		public override void OnEnter()
		{
			object[] args = parameters.Select(p => p.RawValue).ToArray();
			MethodInfo m = behaviour.Value.GetType().GetMethods().First(x => x.Name == methodName && x.GetParameters().Length == args.Length);
			object result = m.Invoke(behaviour.Value, args);
			if (storeResult.NamedVar != null) storeResult.NamedVar.GetType().GetProperty("Value").SetValue(storeResult.NamedVar, result);
			Finish();
		}
	}

	// Reads a property or field of the object.
	public sealed class GetProperty : FsmStateAction
	{
		public FsmObject target;
		public string property;
		public FsmVar store;

		public override void OnEnter()
		{
			Type t = target.Value.GetType();
			object v = t.GetProperty(property)?.GetValue(target.Value) ?? t.GetField(property)?.GetValue(target.Value);
			store.NamedVar.GetType().GetProperty("Value").SetValue(store.NamedVar, v);
			Finish();
		}
	}

	// Stores the texture sent with the event that entered the state.
	public sealed class GetEventInfo : FsmStateAction
	{
		public FsmTexture textureData;

		public override void OnEnter()
		{
			textureData.Value = Fsm.EventData.TextureData;
			Finish();
		}
	}

	// Finishes once that much game time has passed.
	public sealed class Wait : FsmStateAction
	{
		public FsmFloat time;
		float left;

		public override void OnEnter() => left = time.Value;

		public override void OnUpdate()
		{
			if ((left -= Time.deltaTime) <= 0f) Finish();
		}
	}

	// Sends the event to every FSM, as a page's UI tells its scene.
	public sealed class BroadcastEvent : FsmStateAction
	{
		public string eventName;

		public override void OnEnter()
		{
			PlayMakerFSM.BroadcastEvent(eventName);
			Finish();
		}
	}

	// Calls the named method on the owner.
	public sealed class SendMessage : FsmStateAction
	{
		public string methodName;

		public override void OnEnter()
		{
			Owner.SendMessage(methodName);
			Finish();
		}
	}
}
