/*
 * Asks a PageRenderTextureManager for a render texture keyed by id and size, writes it to the
 * optional output variables and fires success or failure. When a manager is given, only that one
 * is asked; otherwise each manager found in the scene is tried in turn until one returns a
 * texture. A companion component destroys an assigned texture when its GameObject is destroyed.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.RenderTexture)]
	public class CreateOrGetPageManagedRenderTexture : FsmStateAction
	{
		[RequiredField]
		public FsmString id;
		[RequiredField]
		public FsmInt width;
		[RequiredField]
		public FsmInt height;
		public FsmInt depth;

		[UIHint(UIHint.Variable)]
		[ObjectType(typeof(RenderTexture))]
		public FsmObject renderTexture;
		[UIHint(UIHint.Variable)]
		public FsmTexture texture;
		[Tooltip("Optional - The Page RenderTexture Manager to use")]
		[ObjectType(typeof(PageRenderTextureManager))]
		public FsmObject pageRenderTextureManager;

		public FsmEvent success;
		public FsmEvent failure;

		public bool everyFrame;

		public override void Reset()
		{
			id = null;
			width = null;
			height = null;
			depth = null;
			renderTexture = null;
			texture = null;
			pageRenderTextureManager = null;
			success = null;
			failure = null;
			everyFrame = false;
		}

		public override void OnUpdate()
		{
			TryCreateOrGetPageManagedRenderTexture();
		}

		public override void OnEnter()
		{
			TryCreateOrGetPageManagedRenderTexture();
				
			// With everyFrame the lookup repeats in OnUpdate, so success or failure is fired again
			// every frame.
			if (!everyFrame)
			{
				Finish();
			}
		}

		private void TryCreateOrGetPageManagedRenderTexture()
		{
			if (pageRenderTextureManager != null && !pageRenderTextureManager.IsNone && pageRenderTextureManager.Value != null)
			{
				if (CreateOrGetRenderTexture(pageRenderTextureManager.Value as PageRenderTextureManager))
				{
					return;
				}
			}
			else
			{
				var managers = Object.FindObjectsOfType<PageRenderTextureManager>();
				foreach (var prtm in managers)
				{
					if (CreateOrGetRenderTexture(prtm))
					{
						return;
					}
				}
			}

			// Reached only when no manager returned a texture, including when the scene has none.
			Fsm.Event(failure);
			Logger.LogWarning(this, "Could not create Render Texture with ID: "+id.Value);
		}

		private bool CreateOrGetRenderTexture(PageRenderTextureManager manager)
		{
			RenderTexture texture;
			// An unset or None depth selects the overload without a depth argument.
			if (depth != null && !depth.IsNone)
			{
				texture = manager.CreateOrGetRenderTexture(id.Value, width.Value, height.Value, depth.Value);
			}
			else
			{
				texture = manager.CreateOrGetRenderTexture(id.Value, width.Value, height.Value);
			}

			if (texture != null)
			{
				if (renderTexture != null)
				{
					renderTexture.Value = texture;
				}
				
				if (this.texture != null)
				{
					this.texture.Value = texture;
				}

				Fsm.Event(success);
				return true;
			}
			return false;
		}
	}
}

/// <summary>
/// This GameObject will destroy a Texture2D on destroy, 
/// avoiding a memory leak if we procedurally generate a texture and then destroy the object it was assigned to.
/// </summary>
internal class DestroyTextureOnDestroy : MonoBehaviour
{
	/// <summary>
	/// Set by Init; OnDestroy frees it when this component's GameObject is destroyed, and does
	/// nothing if Init was never called.
	/// </summary>
	private Texture textureToDestroy;
	public void Init(Texture2D texture)
	{
		this.textureToDestroy = texture;
	}
	
	private void OnDestroy()
	{
		if (textureToDestroy != null)
		{
			Destroy(textureToDestroy);
		}
	}
}
