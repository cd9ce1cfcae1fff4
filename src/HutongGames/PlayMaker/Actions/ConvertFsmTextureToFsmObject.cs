/*
 * Copies a texture variable into a generic object variable, the reverse of the object-to-texture
 * conversion, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.File)]
	public class ConvertFsmTextureToFsmObject : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmTexture Texture;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		[ObjectType(typeof(Texture2D))]
		public FsmObject TextureObject;

		public override void Reset()
		{
			Texture = null;
			TextureObject = null;
		}

		public override void OnEnter()
		{
			// No cast is needed here, since every Texture is a UnityEngine Object.
			TextureObject.Value = Texture.Value;
			Finish();
		}
	}
}
