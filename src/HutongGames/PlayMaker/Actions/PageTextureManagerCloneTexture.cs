/*
 * Asks a directly referenced PageTextureManager to clone a texture, stores the clone in an FSM
 * Texture variable and finishes in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Material)]
	[Tooltip ("Clones a Texture using PageTextureManager")]
	public class PageTextureManagerCloneTexture : FsmStateAction {
		[RequiredField]
		public PageTextureManager pageTextureManager;

		[RequiredField]
		public FsmTexture TextureToClone;

		[RequiredField]		
		public FsmTexture ClonedTexture;

		public override void Reset() {
			pageTextureManager = null;
			TextureToClone = null;
			ClonedTexture = null;
		}

		public override void OnEnter() {
			// The as cast passes null when the source is not a Texture2D.
			ClonedTexture.Value = pageTextureManager.CloneTexture (TextureToClone.Value as Texture2D);

			Finish ();
		}
	}
}
