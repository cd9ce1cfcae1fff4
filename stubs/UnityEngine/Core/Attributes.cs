// Stand-in for Unity's script attributes, AnimationCurve, Gradient and AOT's MonoPInvokeCallback.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	/// <summary>
	/// Unity keeps the menu path in its componentMenu property, but this stub drops the argument.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		/// <summary>
		/// This is a public field, so callers share the array and can edit it in place; Unity's
		/// keys property returns a copy, and changes take effect only when it is assigned back.
		/// </summary>
		public Keyframe[] keys = new Keyframe[0];
		public WrapMode preWrapMode = WrapMode.ClampForever, postWrapMode = WrapMode.ClampForever;
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
		public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
		{
			float s = t1 != t0 ? (v1 - v0) / (t1 - t0) : 0;
			return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0));
		}
		public float Evaluate(float t)
		{
			if (keys.Length == 0) return 0;
			if (keys.Length == 1) return keys[0].value;
			float start = keys[0].time, end = keys[keys.Length - 1].time, len = end - start;
			if (len > 0 && (t < start || t > end))
			{
				WrapMode m = t < start ? preWrapMode : postWrapMode;
				if (m == WrapMode.Loop) t = start + Mathf.Repeat(t - start, len);
				else if (m == WrapMode.PingPong) t = start + Mathf.PingPong(t - start, len);
				else t = Mathf.Clamp(t, start, end);
			}
			if (t <= start) return keys[0].value;
			if (t >= end) return keys[keys.Length - 1].value;
			int i = 0;
			while (keys[i + 1].time < t) i++;
			Keyframe a = keys[i], b = keys[i + 1];
			float dt = b.time - a.time, u = (t - a.time) / dt, u2 = u * u, u3 = u2 * u;
			return (2 * u3 - 3 * u2 + 1) * a.value + (u3 - 2 * u2 + u) * dt * a.outTangent + (-2 * u3 + 3 * u2) * b.value + (u3 - u2) * dt * b.inTangent;
		}
	}

	[Serializable]
	public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
	[Serializable]
	public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
		static T Sample<T>(T[] keys, Func<T, float> time, Func<T, T, float, T> lerp, float t)
		{
			if (t <= time(keys[0])) return keys[0];
			for (int i = 1; i < keys.Length; i++)
				if (t <= time(keys[i])) return lerp(keys[i - 1], keys[i], (t - time(keys[i - 1])) / Math.Max(1e-6f, time(keys[i]) - time(keys[i - 1])));
			return keys[keys.Length - 1];
		}
		public Color Evaluate(float t)
		{
			Color c = colorKeys.Length == 0 ? Color.white : Sample(colorKeys, k => k.time, (a, b, u) => new GradientColorKey(Color.Lerp(a.color, b.color, u), 0), t).color;
			c.a = alphaKeys.Length == 0 ? 1 : Sample(alphaKeys, k => k.time, (a, b, u) => new GradientAlphaKey(Mathf.Lerp(a.alpha, b.alpha, u), 0), t).alpha;
			return c;
		}
	}
}

namespace AOT
{
	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type type) { } }
}
