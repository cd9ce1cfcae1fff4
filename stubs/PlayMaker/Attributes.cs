// Stand-in for PlayMaker's action attributes and enums: editor metadata that the actions carry.
using System;

namespace HutongGames.PlayMaker
{
	public enum ActionCategory { Array, Audio, Debug, File, GameObject, Material, Math, Other, ParticleSystem, Physics, RenderTexture, StateMachine, Texture, Variable, Vector3 }
	public enum UIHint { Variable, Layer }
	public enum VariableType { GameObject, Material }
	public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }
	public enum LogLevel { Info }

	/// <summary>
	/// These constructors discard their arguments; PlayMaker's attributes keep them, such as a
	/// tooltip's text, for its editor.
	/// </summary>
	public sealed class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute(ActionCategory category) { }
		public ActionCategoryAttribute(string category) { }
	}

	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string text) { }
	}

	public sealed class RequiredFieldAttribute : Attribute { }

	public sealed class UIHintAttribute : Attribute
	{
		public UIHintAttribute(UIHint hint) { }
	}

	public sealed class ObjectTypeAttribute : Attribute
	{
		public ObjectTypeAttribute(Type type) { }
	}

	public sealed class CheckForComponentAttribute : Attribute
	{
		public CheckForComponentAttribute(Type type) { }
	}

	public sealed class ArrayEditorAttribute : Attribute
	{
		public ArrayEditorAttribute(VariableType type) { }
	}

	public sealed class ActionSectionAttribute : Attribute
	{
		public ActionSectionAttribute(string name) { }
	}
}
