/*
 * Finds the index of the array GameObject that lies closest to a reference GameObject and stores
 * it in an int variable, once or every frame.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Array)]
	[Tooltip ("Gets the array value with the minimum distance")]
	public class MinDistArray : FsmStateAction {
		[RequiredField]
		[Tooltip("The Game Object to Compare Distance")]
		public FsmGameObject gameObject;

		[RequiredField]
		[Tooltip("The Array Variable to use.")]
		[ArrayEditor(VariableType.GameObject)]
		public FsmArray array;
		
		[RequiredField]
		[Tooltip("Store the idx in a variable.")]
		public FsmInt minDistIdxValue;
		
		[Tooltip("Repeat every frame. Useful if the variable is changing.")]
		public bool everyFrame;
		
		public override void Reset() {
			gameObject = null;
			array = null;
			minDistIdxValue = null;
			everyFrame = false;
		}
		
		public override void OnEnter() {							
			DoMinDistArray ();

			if (!everyFrame) {
				Finish ();
			}
		}

		public override void OnUpdate() {						
			DoMinDistArray ();
		}

		void DoMinDistArray() {
			// With the reference unset or the array empty, the stored index keeps its previous
			// value.
			if (gameObject.IsNone || array.Length == 0) {
				return;
			}

			// Element 0 seeds the minimum so the loop starts at 1; every element must be a
			// GameObject.
			var minDist = Vector3.Distance (gameObject.Value.transform.position, (array.Get(0) as GameObject).transform.position);
			var minDistIdx = 0;

			for (var insideIdx = 1; insideIdx < array.Length; ++insideIdx) {				
				var innerDist = Vector3.Distance (gameObject.Value.transform.position, (array.Get(insideIdx) as GameObject).transform.position);

				// The strict comparison keeps the earliest index on ties, so distances 3, 1, 1
				// give index 1.
				if (innerDist < minDist) {
					minDist = innerDist;
					minDistIdx = insideIdx;
				}
			}

			minDistIdxValue.Value = minDistIdx;
		}
	}
}
