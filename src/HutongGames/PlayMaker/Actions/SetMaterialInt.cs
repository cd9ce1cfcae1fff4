/*
 * Sets a named integer shader property, either on a given Material or on one of the materials of
 * the target object's Renderer, once or every frame. A supplied material takes priority and skips
 * the renderer path. The renderer comes from ComponentAction's cache, which UpdateCache refreshes
 * for the target object.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Material)]
	[Tooltip("Sets a named int in a game object's material.")]
	public class SetMaterialInt : ComponentAction<Renderer>
	{
		[Tooltip("The GameObject that the material is applied to.")]
		[CheckForComponent(typeof(Renderer))]
		public FsmOwnerDefault gameObject;

		[Tooltip("GameObjects can have multiple materials. Specify an index to target a specific material.")]
		public FsmInt materialIndex;

		[Tooltip("Alternatively specify a Material instead of a GameObject and Index.")]
		public FsmMaterial material;

		[RequiredField]
		[Tooltip("A named int parameter in the shader.")]
		public FsmString namedInt;

		[RequiredField]
		[Tooltip("Set the parameter value.")]
		public FsmInt intValue;

		[Tooltip("Repeat every frame. Useful if the value is animated.")]
		public bool everyFrame;

		public override void Reset()
		{
			gameObject = null;
			materialIndex = 0;
			material = null;
			namedInt = string.Empty;
			intValue = 0;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoSetMaterialInt();

			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoSetMaterialInt();
		}

		void DoSetMaterialInt()
		{
			if (material.Value != null)
			{
				material.Value.SetInt(namedInt.Value, intValue.Value);
				return;
			}

			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			// When UpdateCache returns false, the method stops here before renderer is used.
			if (!UpdateCache(go))
			{
				return;
			}

			if (renderer.material == null)
			{
				LogError("Missing Material!");
				return;
			}
			
			// Index 0 goes through renderer.material. A higher index is used only while it is
			// below the material count, so with 2 materials, index 1 is set and index 2 is skipped
			// without a message.
			if (materialIndex.Value == 0)
			{
				renderer.material.SetInt(namedInt.Value, intValue.Value);
			}
			else if (renderer.materials.Length > materialIndex.Value)
			{
				var materials = renderer.materials;  // get a copy
				materials[materialIndex.Value].SetInt(namedInt.Value, intValue.Value);
				renderer.materials = materials; // assign it back
			}
		}
	}
}
