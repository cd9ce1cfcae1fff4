/*
 * Exposes the ColARManager singleton to the FSM by storing its GameObject and the component itself
 * into whichever output variables are set, and finishes in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.GameObject)]
	[Tooltip ("Gets Quiver Manager GameObject")]
	public class GetQuiverManager : FsmStateAction {		
		[UIHint (UIHint.Variable)]
		public FsmGameObject storeQuiverManager;

		[UIHint (UIHint.Variable)]
		[ObjectType(typeof(ColARManager))]
		public FsmObject objQuiverManager;
		
		public override void Reset() {
			storeQuiverManager = null;
			objQuiverManager = null;
		}

		public override void OnEnter() {
			// With no singleton instance, both outputs keep their previous values.
			if (ColARManager.Instance != null) {
				// Variables marked None are skipped.
				if (storeQuiverManager != null && !storeQuiverManager.IsNone) {
					storeQuiverManager.Value = ColARManager.Instance.gameObject;
				}

				if (objQuiverManager != null && !objQuiverManager.IsNone) {
					objQuiverManager.Value = ColARManager.Instance;
				}
			}

			Finish ();
		}
	}
}
