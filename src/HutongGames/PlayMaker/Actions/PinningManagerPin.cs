/*
 * Pins or unpins content through the PinningManager singleton according to doPin, then finishes in
 * the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Pins or Unpins content")]
	public class PinningManagerPin : FsmStateAction {
		[RequiredField]
		public FsmBool doPin;

		public FsmBool forceResetTracking;

		public override void Reset() {						
			doPin = null;
			forceResetTracking = null;
		}
		
		public override void OnEnter() {			

			if (PinningManager.Instance == null) {
				Logger.LogError (this, "No PinningManager Instance");
				Finish ();
				return;
			}

			if (doPin.Value) {				
				// An unassigned forceResetTracking selects the parameterless Pin overload instead
				// of passing a value.
				if (forceResetTracking != null) {
					PinningManager.Instance.Pin (forceResetTracking.Value);
				} else {
					PinningManager.Instance.Pin ();
				}
			} else {
				PinningManager.Instance.UnPin ();
			}

			Finish();
		}		
	}
}
