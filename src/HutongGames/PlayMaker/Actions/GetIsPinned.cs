/*
 * Reads the pinning state from the PinningManager singleton into a Bool variable, once on entry or
 * every frame when everyFrame is set.
 */
namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Returns whether pinning is enabled.")]
	public class GetIsPinned : FsmStateAction {		
		[UIHint (UIHint.Variable)]
		[Tooltip ("Store the pinning state in a Bool Variable.")]
		public FsmBool storeResult;
		
		[Tooltip ("Repeat every frame.")]
		public bool everyFrame;
		
		public override void Reset() {
			storeResult = null;
			everyFrame = false;
		}

		public override void OnEnter() {
			DoGetIsPinned();
			
			if (!everyFrame) {
				Finish();
			}
		}		
		
		public override void OnUpdate() {
			DoGetIsPinned ();
		}

		void DoGetIsPinned() {
			// An unassigned result variable turns the read into a no-op.
			if (storeResult == null) {
				return;
			}
			storeResult.Value = PinningManager.Instance.isPinned;
		}
	}
}
