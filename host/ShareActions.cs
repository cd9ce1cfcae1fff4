// Report, the sharing and actions pages' logging action: "<text>" with each {n} the n-th value (a texture as WxH, an
// object by name, "none" for nothing or a destroyed object).
using System;
using System.Globalization;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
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
