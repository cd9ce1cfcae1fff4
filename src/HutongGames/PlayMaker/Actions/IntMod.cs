/*
 * Replaces an integer variable with its remainder modulo another value, once or every frame.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Math)]
	[Tooltip ("Mod operation")]
	public class IntMod : FsmStateAction {
		
		[RequiredField]
		[UIHint (UIHint.Variable)]
		public FsmInt intVariable;
		
		[RequiredField]
		public FsmInt modValue;
		
		public bool everyFrame;
		
		public override void Reset() {
			intVariable = null;
			modValue = null;
			everyFrame = false;
		}

		public override void OnEnter() {
			DoMod ();
			
			if (!everyFrame) {
				Finish();
			}
		}
		
		public override void OnUpdate() {
			DoMod ();
		}

		void DoMod() {
			// C# % keeps the dividend's sign, so -7 % 3 gives -1, and a modValue of 0 throws
			// DivideByZeroException.
			intVariable.Value = intVariable.Value % modValue.Value;
		}
	}
}
