/*
 * Looks up a render texture by ID in a page render-texture manager, writes it to Object and
 * Texture variables and sends success or failure. An explicitly given manager is the only one
 * tried; otherwise every manager in the scene is searched in the order FindObjectsOfType returns
 * them, and the first hit wins. With everyFrame set, the lookup and its event repeat each frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.StateMachine) ]
	public class GetPageManagedRenderTexture : FsmStateAction {
		[RequiredField]
		public FsmString id;

		[UIHint (UIHint.Variable)]
		[ObjectType(typeof(RenderTexture))]
		public FsmObject renderTexture;

		[UIHint (UIHint.Variable)]
		public FsmTexture texture;

		[Tooltip("Optional - The Page RenderTexture Manager to use")]
		[ObjectType(typeof(PageRenderTextureManager))]
		public FsmObject pageRenderTextureManager;
		
		public FsmEvent success;
		public FsmEvent failure;

		public bool everyFrame;

		public override void Reset() {
			id = null;
			renderTexture = null;
			texture = null;
			pageRenderTextureManager = null;
			success = null;
			failure = null;
			everyFrame = false;
		}
		
		public override void OnUpdate() {
			TryGetPageManagedRenderTexture();
		}
	
		public override void OnEnter() {
			TryGetPageManagedRenderTexture();
			
			if (!everyFrame) {
				Finish();
			}
		}

		void TryGetPageManagedRenderTexture() {			
			// A manager that is set but lacks the ID falls through to the failure path without
			// searching the scene.
			if (pageRenderTextureManager != null && !pageRenderTextureManager.IsNone && pageRenderTextureManager.Value != null) {
				if (GetRenderTexture(pageRenderTextureManager.Value as PageRenderTextureManager)) {
					return;
				}
			} else {
				var managers = GameObject.FindObjectsOfType<PageRenderTextureManager>();

				foreach(var manager in managers) {					
					if (GetRenderTexture(manager)) {
						return;
					}
				}
			}

			// Reached only when no manager produced a texture for the ID.
			Logger.LogWarning (this, "Could not find Render Texture with ID: " + id.Value);
			Fsm.Event (failure);
		}

		/// <summary>
		/// Returns true and sends success only when the manager has the ID; unassigned output
		/// variables are skipped.
		/// </summary>
		bool GetRenderTexture(PageRenderTextureManager manager) {
			var rt = manager.GetRenderTexture (id.Value);
			if (rt != null) {
				if (renderTexture != null) {
					renderTexture.Value = rt;
				}

				if (texture != null) {
					texture.Value = rt;
				}

				Fsm.Event (success);
				return true;
			}

			return false;
		}
	}
}
