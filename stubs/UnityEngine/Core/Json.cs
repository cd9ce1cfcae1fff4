// Stand-in for Unity's JsonUtility: the serialized fields of plain classes to and from JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static IEnumerable<FieldInfo> Fields(Type t)
		{
			List<Type> chain = new List<Type>();
			for (Type b = t; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(Component) && b != typeof(Behaviour) && b != typeof(MonoBehaviour); b = b.BaseType) chain.Insert(0, b);
			foreach (Type b in chain)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
						yield return f;
		}

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			StringBuilder b = new StringBuilder();
			WriteObject(b, obj, prettyPrint, 0);
			return b.ToString();
		}

		static void WriteObject(StringBuilder b, object obj, bool pretty, int depth)
		{
			b.Append('{');
			bool first = true;
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				if (!first) b.Append(',');
				first = false;
				if (pretty) b.Append('\n').Append(' ', (depth + 1) * 4);
				Quote(b, f.Name);
				b.Append(pretty ? ": " : ":");
				WriteValue(b, f.GetValue(obj), f.FieldType, pretty, depth + 1);
			}
			if (pretty && !first) b.Append('\n').Append(' ', depth * 4);
			b.Append('}');
		}

		static void Quote(StringBuilder b, string s)
		{
			b.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': b.Append("\\\""); break;
					case '\\': b.Append("\\\\"); break;
					case '\n': b.Append("\\n"); break;
					case '\r': b.Append("\\r"); break;
					case '\t': b.Append("\\t"); break;
					default: if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4")); else b.Append(c); break;
				}
			}
			b.Append('"');
		}

		static void WriteValue(StringBuilder b, object v, Type t, bool pretty, int depth)
		{
			if (t == typeof(string)) Quote(b, (string)v ?? "");
			else if (t == typeof(bool)) b.Append((bool)v ? "true" : "false");
			else if (t.IsEnum) b.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture));
			else if (t == typeof(float)) b.Append(((float)v).ToString("R", CultureInfo.InvariantCulture));
			else if (t == typeof(double)) b.Append(((double)v).ToString("R", CultureInfo.InvariantCulture));
			else if (t.IsPrimitive) b.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
			else if (typeof(Object).IsAssignableFrom(t)) b.Append("{\"instanceID\":").Append(v is Object o && o ? o.id : 0).Append('}');
			else if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				b.Append('[');
				int i = 0;
				if (v != null) foreach (object e in (IEnumerable)v) { if (i++ > 0) b.Append(','); WriteValue(b, e, et, pretty, depth); }
				b.Append(']');
			}
			else WriteObject(b, v ?? Activator.CreateInstance(t, true), pretty, depth);
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			// Any type is created here, including MonoBehaviour and ScriptableObject subclasses,
			// for which Unity throws ArgumentException because they cannot be created as new
			// instances from JSON.
			object obj = Activator.CreateInstance(type, true);
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					Fill(doc.RootElement, obj);
			}
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
			return obj;
		}

		static void Fill(JsonElement e, object obj)
		{
			if (e.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
			foreach (FieldInfo f in Fields(obj.GetType()))
				if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj)));
		}

		static object Read(JsonElement e, Type t, object current)
		{
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText();
			if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
			if (t.IsEnum) return Enum.ToObject(t, e.ValueKind == JsonValueKind.Number ? e.GetInt64() : 0);
			if (t.IsPrimitive) return e.ValueKind == JsonValueKind.Number ? Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture) : current;
			if (typeof(Object).IsAssignableFrom(t)) return current;
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				List<object> items = e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().Select(x => Read(x, et, et.IsValueType ? Activator.CreateInstance(et) : null)).ToList() : new List<object>();
				if (t.IsArray)
				{
					Array a = Array.CreateInstance(et, items.Count);
					for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
					return a;
				}
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object x in items) l.Add(x);
				return l;
			}
			if (e.ValueKind != JsonValueKind.Object) return current;
			object o = current ?? Activator.CreateInstance(t, true);
			Fill(e, o);
			return o;
		}
	}
}
