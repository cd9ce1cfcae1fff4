// PlayMaker's built-in actions the sharing and actions pages' FSMs use beside the app's own (Call Method, Get Property,
// Get Event Info, Wait, Send Event to all FSMs), as those FSMs hold them, and Report, the pages' logging action: "<text>" with each {n} the n-th
// value (a texture as WxH, an object by name, "none" for nothing or a destroyed object).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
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
	public sealed class Broadcast : FsmStateAction
	{
		public string eventName;

		public override void OnEnter()
		{
			PlayMakerFSM.BroadcastEvent(eventName);
			Finish();
		}
	}

	public sealed class Report : FsmStateAction
	{
		public string text;
		public NamedVariable[] values;

		public override void OnEnter()
		{
			Debug.Log(string.Format(CultureInfo.InvariantCulture, text, values.Select(v => (object)Show(v.RawValue)).ToArray()));
			Finish();
		}

		static string Show(object v) => v switch
		{
			Texture t => t == null ? "none" : t.width + "x" + t.height,
			Object o => o == null ? "none" : o.name,
			null => "none",
			float f => f.ToString("0.###", CultureInfo.InvariantCulture),
			Vector3 p => "(" + string.Join(", ", new[] { p.x, p.y, p.z }.Select(c => (Math.Round(c, 2) + 0.0).ToString(CultureInfo.InvariantCulture))) + ")",
			_ => v.ToString(),
		};
	}
}
