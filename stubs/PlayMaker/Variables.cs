// Stand-in for PlayMaker's FSM variables: values an action reads or writes, shared through their Fsm by name.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public abstract class NamedVariable
	{
		public string Name { get; set; }
		public bool UseVariable { get; set; }
		public bool IsNone => UseVariable && string.IsNullOrEmpty(Name);
		public abstract object RawValue { get; }

		public override string ToString() => RawValue?.ToString() ?? "";
	}

	[Serializable]
	public abstract class NamedVariable<T> : NamedVariable
	{
		public T Value { get; set; }
		public override object RawValue => Value;
	}

	[Serializable]
	public class FsmFloat : NamedVariable<float>
	{
		public static implicit operator FsmFloat(float value) => new FsmFloat { Value = value };
	}

	[Serializable]
	public class FsmInt : NamedVariable<int>
	{
		public static implicit operator FsmInt(int value) => new FsmInt { Value = value };
	}

	[Serializable]
	public class FsmBool : NamedVariable<bool>
	{
		public static implicit operator FsmBool(bool value) => new FsmBool { Value = value };
	}

	[Serializable]
	public class FsmString : NamedVariable<string>
	{
		public static implicit operator FsmString(string value) => new FsmString { Value = value };
	}

	[Serializable]
	public class FsmVector2 : NamedVariable<Vector2>
	{
		public static implicit operator FsmVector2(Vector2 value) => new FsmVector2 { Value = value };
	}

	/// <summary>
	/// No implicit conversion from Vector3 is defined here, unlike PlayMaker; the same holds for
	/// FsmQuaternion and FsmColor below.
	/// </summary>
	[Serializable]
	public class FsmVector3 : NamedVariable<Vector3> { }

	[Serializable]
	public class FsmQuaternion : NamedVariable<Quaternion> { }

	[Serializable]
	public class FsmColor : NamedVariable<Color> { }

	[Serializable]
	public class FsmGameObject : NamedVariable<GameObject>
	{
		public static implicit operator FsmGameObject(GameObject value) => new FsmGameObject { Value = value };
	}

	[Serializable]
	public class FsmObject : NamedVariable<UnityEngine.Object>
	{
		public static implicit operator FsmObject(UnityEngine.Object value) => new FsmObject { Value = value };
	}

	[Serializable]
	public class FsmMaterial : NamedVariable<Material>
	{
		public static implicit operator FsmMaterial(Material value) => new FsmMaterial { Value = value };
	}

	[Serializable]
	public class FsmTexture : NamedVariable<Texture>
	{
		public static implicit operator FsmTexture(Texture value) => new FsmTexture { Value = value };
	}

	[Serializable]
	public class FsmEnum : NamedVariable<Enum>
	{
		public static implicit operator FsmEnum(Enum value) => new FsmEnum { Value = value };
	}

	[Serializable]
	public class FsmArray : NamedVariable
	{
		public object[] Values { get; set; } = new object[0];
		public int Length => Values.Length;
		public override object RawValue => Values;

		public object Get(int index) => Values[index];
	}

	// A variable of any type, read back as an object.
	[Serializable]
	public class FsmVar
	{
		public NamedVariable NamedVar { get; set; }

		public FsmVar() { }
		public FsmVar(NamedVariable variable) { NamedVar = variable; }

		public object GetValue() => NamedVar?.RawValue;
	}

	[Serializable]
	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption { get; set; }
		public FsmGameObject GameObject { get; set; } = new FsmGameObject();
	}
}
