/*
 * Copies an FSM Texture variable into a generic FSM Object variable, once on entry or every frame
 * while everyFrame is set, so actions that take an Object can use the same texture.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Material)]
	[Tooltip ("Gets the value of an FSM Texture as a Texture object.")]
	public class GetFSMTextureValue : FsmStateAction {

		[RequiredField]
		[UIHint (UIHint.Variable)]
		public FsmTexture texture;
		
		[RequiredField]
		public FsmObject objectVariable;
		
		[Tooltip ("Repeat every frame.")]
		public bool everyFrame;
		
		public override void Reset() {
			texture = null;
			objectVariable = null;
			everyFrame = false;			
		}

		public override void OnEnter() {
			objectVariable.Value = texture.Value;
			if (!everyFrame) {
				Finish ();
			}
		}

		/// <summary>
		/// Repeating the copy keeps the object variable in step with later changes to the texture
		/// variable.
		/// </summary>
		public override void OnUpdate() {
			objectVariable.Value = texture.Value;
		}
	}
}
