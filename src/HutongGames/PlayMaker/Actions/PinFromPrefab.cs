/*
 * Asks the PinningManager singleton to pin from its prefab, or logs an error when no instance
 * exists; either way it finishes in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Plays or stops the particle system")]
	public class PinFromPrefab : FsmStateAction {
		public override void Reset() {						
		}
		
		public override void OnEnter() {			
			if (PinningManager.Instance == null) {
				Logger.LogError (this, "No PinningManager Instance");
				Finish ();
				return;
			}
			
			PinningManager.Instance.PinFromPrefab ();			
			Finish();
		}

	}
}
