// Stand-in for Unity's Java bridge (AndroidJavaObject/Class/Proxy): calls reach the phone's stand-in classes registered by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaProxy
	{
		public readonly string javaInterface;
		public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }
		// The Java side calls an interface method by name; it reaches the C# method of that name.
		public virtual object Invoke(string methodName, object[] args)
		{
			var m = StandIn.JavaClasses.Find(GetType(), methodName, args, false);
			if (m == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: " + javaInterface + "." + methodName);
			return StandIn.JavaClasses.Run(m, this, args);
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		internal readonly Type type;
		internal readonly object obj;
		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = StandIn.JavaClasses.Normalize(className);
			type = StandIn.JavaClasses.Lookup(this.className);
			args = StandIn.JavaClasses.Unwrap(args);
			var ctor = type.GetConstructors().FirstOrDefault(c => StandIn.JavaClasses.Fits(c.GetParameters(), args));
			if (ctor == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + this.className + " takes " + args.Length + " arguments");
			obj = StandIn.JavaClasses.Run(ctor, null, args);
		}
		internal AndroidJavaObject(string className, Type type, object obj) { this.className = className; this.type = type; this.obj = obj; }

		object Member(string name, object target, bool isStatic, object[] args)
		{
			args = StandIn.JavaClasses.Unwrap(args);
			var m = StandIn.JavaClasses.Find(type, name, args, isStatic);
			if (m == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (isStatic ? "static" : "non-static") + " method \"" + className + "." + name + "\"");
			return StandIn.JavaClasses.Run(m, target, args);
		}
		object StaticField(string name)
		{
			var f = StandIn.JavaClasses.Field(type, name);
			if (f == null) throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field \"" + name + "\" in " + className);
			return f is FieldInfo fi ? fi.GetValue(null) : ((PropertyInfo)f).GetValue(null);
		}

		public void Call(string methodName, params object[] args) { Member(methodName, Instance(), false, args); }
		public T Call<T>(string methodName, params object[] args) { return StandIn.JavaClasses.Wrap<T>(Member(methodName, Instance(), false, args)); }
		public void CallStatic(string methodName, params object[] args) { Member(methodName, null, true, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return StandIn.JavaClasses.Wrap<T>(Member(methodName, null, true, args)); }
		public T GetStatic<T>(string fieldName) { return StandIn.JavaClasses.Wrap<T>(StaticField(fieldName)); }
		object Instance()
		{
			if (obj == null) throw new AndroidJavaException("java.lang.NullPointerException: " + className + " is a class, not an object");
			return obj;
		}
		/// <summary>
		/// Dispose is empty here, where Unity releases the Java object it holds.
		/// </summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(StandIn.JavaClasses.Normalize(className), StandIn.JavaClasses.Lookup(StandIn.JavaClasses.Normalize(className)), null) { }
	}
}

namespace UnityEngine.StandIn
{
	// The Java classes the phone stand-in (the Android assembly) provides, by Java name ("android.os.Build$VERSION");
	// a name registered without a package stands for that class in any package (the app's own plugin classes).
	public static class JavaClasses
	{
		static readonly Dictionary<string, Type> byName = new Dictionary<string, Type>();
		static bool phoneLoaded;
		public static void Register(string javaName, Type type) { lock (byName) byName[javaName] = type; }

		internal static string Normalize(string name) => name.Replace('/', '.');
		internal static Type Lookup(string name)
		{
			if (!phoneLoaded)
			{
				phoneLoaded = true;
				try { RuntimeHelpers.RunModuleConstructor(Assembly.Load("Android").ManifestModule.ModuleHandle); }
				catch (System.IO.IOException) { }
			}
			lock (byName)
				if (byName.TryGetValue(name, out var t) || byName.TryGetValue(name.Substring(name.LastIndexOf('.') + 1), out t)) return t;
			throw new AndroidJavaException("java.lang.ClassNotFoundException: " + name);
		}
		static string NameOf(Type t)
		{
			lock (byName) foreach (var kv in byName) if (kv.Value == t) return kv.Key;
			return t.FullName;
		}

		internal static object[] Unwrap(object[] args) =>
			(args ?? new object[0]).Select(a => a is AndroidJavaObject o ? o.obj : a).ToArray();
		internal static T Wrap<T>(object r)
		{
			if (r == null) return default;
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)(r as AndroidJavaObject ?? new AndroidJavaObject(NameOf(r.GetType()), r.GetType(), r));
			if (r is T t) return t;
			return (T)Convert.ChangeType(r, typeof(T));
		}

		internal static bool Fits(ParameterInfo[] ps, object[] args)
		{
			if (ps.Length != args.Length) return false;
			for (int i = 0; i < ps.Length; i++)
			{
				Type p = ps[i].ParameterType;
				if (args[i] == null ? p.IsValueType : !p.IsInstanceOfType(args[i]) && !(p.IsPrimitive && args[i] is IConvertible)) return false;
			}
			return true;
		}
		internal static MethodInfo Find(Type type, string name, object[] args, bool isStatic)
		{
			var flags = BindingFlags.Public | BindingFlags.NonPublic | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
			var all = type.GetMethods(flags).Where(m => m.Name == name && Fits(m.GetParameters(), args)).ToList();
			return all.FirstOrDefault(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(args.Select(a => a?.GetType() ?? typeof(object)))) ?? all.FirstOrDefault();
		}
		internal static MemberInfo Field(Type type, string name)
		{
			return (MemberInfo)type.GetField(name, BindingFlags.Public | BindingFlags.Static) ?? type.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
		}
		internal static object Run(MethodBase m, object target, object[] args)
		{
			var ps = m.GetParameters();
			var a = new object[args.Length];
			for (int i = 0; i < a.Length; i++)
				a[i] = args[i] == null || ps[i].ParameterType.IsInstanceOfType(args[i]) ? args[i] : Convert.ChangeType(args[i], ps[i].ParameterType);
			try { return m is ConstructorInfo c ? c.Invoke(a) : m.Invoke(target, a); }
			catch (TargetInvocationException e) when (!(e.InnerException is AndroidJavaException))
			{
				throw new AndroidJavaException("java.lang.RuntimeException: " + e.InnerException.Message);
			}
			catch (TargetInvocationException e) { throw e.InnerException; }
		}
	}
}
