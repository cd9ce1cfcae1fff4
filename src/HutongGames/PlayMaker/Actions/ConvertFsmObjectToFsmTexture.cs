/*
 * Copies a generic object variable into a texture variable in one step on entry.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.File)]
	public class ConvertFsmObjectToFsmTexture : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[ObjectType(typeof(Texture2D))]
		public FsmObject TextureObject;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmTexture Texture;

		public override void Reset()
		{
			Texture = null;
			TextureObject = null;
		}

		public override void OnEnter()
		{
			// The as cast stores null when the object is not a Texture, instead of throwing.
			Texture.Value = TextureObject.Value as Texture;
			Finish();
		}
	}
}
