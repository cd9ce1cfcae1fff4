// Stand-in for Unity's field serialization: Instantiate's deep copy (references re-pointed) and new components' defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
	static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engine = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				ConstructorInfo cc = original.GetType().GetConstructor(new[] { original.GetType() });
				// Unity copies such an asset's serialized fields deeply; without a copy
				// constructor this MemberwiseClone is shallow, so reference fields such as arrays
				// and lists stay shared with the original.
				Object copy = (Object)(cc != null ? cc.Invoke(new object[] { original }) : memberwise.Invoke(original, null));
				copy.id = Object.NewId();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CreateShell(srcGo, map);
			foreach (var kv in map.ToList())
				if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
			root.name = srcGo.name + "(Clone)";
			Transform t = root.transform, st = srcGo.transform;
			t.localPosition = pos ?? st.position;
			t.localRotation = rot ?? st.rotation;
			if (root.activeInHierarchy) Engine.ActivationChanged(root, true);
			return map[original] as Object;
		}

		static GameObject CreateShell(GameObject src, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name);
			map[src] = go;
			go.activeSelfFlag = src.activeSelfFlag;
			go.layer = src.layer;
			go.tag = src.tag;
			Transform st = src.transform, t = go.transform;
			map[st] = t;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(nc);
				map[c] = nc;
			}
			foreach (Transform child in st.children)
			{
				GameObject cg = CreateShell(child.gameObject, map);
				cg.transform.parentT = t;
				t.children.Add(cg.transform);
			}
			return go;
		}

		static FieldInfo[] Fields(Type type)
		{
			if (fieldCache.TryGetValue(type, out FieldInfo[] fs)) return fs;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type b = type; b != null && b != typeof(Component) && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(Flags))
				{
					if (f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					if (b == typeof(Behaviour) || b == typeof(MonoBehaviour)) { if (f.Name == "enabledFlag") list.Add(f); continue; }
					// Unity copies only serialized fields of any script; here that filter applies
					// just to types from the App assembly, and other types copy every instance
					// field, private ones included.
					if (b.Assembly.GetName().Name == "App" && (f.IsInitOnly || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					list.Add(f);
				}
			return fieldCache[type] = list.ToArray();
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
			if (v is Array arr)
			{
				Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && v is IList list)
			{
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in list) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			// Unity does not serialize dictionaries or the other collections handled below, so its
			// clone keeps whatever the constructor made; this stub copies their contents.
			if (t.IsGenericType && v is IDictionary dict)
			{
				IDictionary nd = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in dict) nd[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
				return nd;
			}
			if (t.IsGenericType && t.Namespace == "System.Collections.Generic" && t.GetConstructor(new[] { typeof(IEnumerable<>).MakeGenericType(t.GetGenericArguments()) }) != null)
				return Activator.CreateInstance(t, v);
			if (t.IsValueType)
			{
				if (t.Namespace == "UnityEngine" && t.Assembly == engine) return v;
				object boxed = memberwise.Invoke(v, null);
				foreach (FieldInfo f in AllFields(t)) f.SetValue(boxed, CopyValue(f.GetValue(v), map, depth + 1));
				return boxed;
			}
			if ((t.Attributes & TypeAttributes.Serializable) != 0 && !(v is Delegate) && t.Namespace?.StartsWith("System") != true)
			{
				// Unity serializes plain classes by value, so one instance referenced twice
				// becomes two copies; this map keeps such references shared in the clone.
				if (map.TryGetValue(v, out object done)) return done;
				object copy = memberwise.Invoke(v, null);
				map[v] = copy;
				foreach (FieldInfo f in AllFields(t)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
				return copy;
			}
			return v;
		}

		internal static void InitDefaults(object o, int depth = 0)
		{
			if (depth > 7) return;
			foreach (FieldInfo f in Serialized(o.GetType()))
			{
				if (f.FieldType.IsValueType || f.GetValue(o) != null) continue;
				object v = Default(f.FieldType);
				if (v == null) continue;
				if (!(v is string) && !(v is IEnumerable)) InitDefaults(v, depth + 1);
				f.SetValue(o, v);
			}
		}

		static object Default(Type t)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray && t.GetArrayRank() == 1 && Serializable(t.GetElementType())) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])) return Activator.CreateInstance(t);
			if (Serializable(t) && !t.IsValueType && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return null;
		}

		static bool Serializable(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
			|| (!t.IsAbstract && !t.IsInterface && !t.IsArray && !(t.IsGenericType && !t.IsValueType) && (t.Attributes & TypeAttributes.Serializable) != 0 && t.Namespace?.StartsWith("System") != true);

		static IEnumerable<FieldInfo> Serialized(Type type)
		{
			for (Type b = type; b != null && b != typeof(MonoBehaviour) && b != typeof(Behaviour) && b != typeof(Component) && b != typeof(ScriptableObject) && b != typeof(Object) && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(Flags))
					if (!f.IsInitOnly && !f.IsLiteral && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
						yield return f;
		}

		static IEnumerable<FieldInfo> AllFields(Type t)
		{
			for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(Flags)) if (!f.IsLiteral && !f.IsStatic) yield return f;
		}
	}
}
