/*
 * Hands a texture to a directly referenced PageTextureManager for destruction and finishes in the
 * same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Material)]
	[Tooltip ("Clones a Texture using PageTextureManager")]
	public class PageTextureManagerDestroyTexture : FsmStateAction {
		[RequiredField]
		public PageTextureManager pageTextureManager;

		[RequiredField]
		public FsmTexture TextureToDestroy;
		
		public override void Reset() {
			pageTextureManager = null;
			TextureToDestroy = null;			
		}

		public override void OnEnter() {
			// A texture that is not a Texture2D reaches the manager as null.
			pageTextureManager.DestroyTexture (TextureToDestroy.Value as Texture2D);

			Finish ();
		}
	}
}
