/*
 * Flips the PinningManager singleton's pin state, pinning unpinned content and unpinning pinned
 * content; a missing instance is logged and the action finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Toggles Pinning")]
	public class PinningManagerTogglePin : FsmStateAction {		
		public FsmBool forceResetTracking;

		public override void Reset() {						
			forceResetTracking = null;
		}
		
		public override void OnEnter() {			

			if (PinningManager.Instance == null) {
				Logger.LogError (this, "No PinningManager Instance");
				Finish ();
				return;
			}

			// isPinned is read once, so each entry performs exactly one pin or unpin.
			if (!PinningManager.Instance.isPinned) {				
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
