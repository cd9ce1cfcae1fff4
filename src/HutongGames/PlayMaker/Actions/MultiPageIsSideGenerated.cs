/*
 * Sends trueEvent or falseEvent depending on whether the chosen side of a multi-page marker has
 * been generated, checking once or every frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip ("Fire events if multi page side is generated")]
	public class MultiPageIsSideGenerated : FsmStateAction {
		[RequiredField]
		public FsmString pageCode;

		[RequiredField]
		[ObjectType(typeof(ColARMultiPage.enumSides))]
		public FsmEnum Side;

		public FsmEvent trueEvent;
		public FsmEvent falseEvent;

		public bool everyFrame;

		public override void Reset() {
			trueEvent = null;
			falseEvent = null;
			everyFrame = false;
		}

		public override void OnEnter() {
			CheckSideGenerated ();

			if (!everyFrame) {
				Finish ();
			}
		}

		public override void OnUpdate() {						
			CheckSideGenerated ();
		}

		/// <summary>
		/// Resolves the manager and page again on each call, so with everyFrame set a page that is
		/// registered later is found on a following frame; failures are logged and send no event.
		/// </summary>
		void CheckSideGenerated() {
			if (ColARManager.Instance == null) {
				Logger.Log (this, "Cannot get generated sides. No colARManager instance");								
				return;
			}

			if (pageCode == null) {
				Logger.LogWarning (this, "Cannot get generated sides, there is no page code supplied");								
				return;
			}

			var page = ColARManager.Instance.FindPageByCode (pageCode.Value) as ColARMultiPage;

			if (page == null) {				
				Logger.Log (this, "Cannot get generated sides. No page for: " + pageCode.Value);	
			} else {
				// The FsmEnum holds a boxed value that is cast back to the side enum to index
				// Targets.
				var side = (ColARMultiPage.enumSides)Side.Value;

				// With everyFrame set, the matching event is sent again each frame.
				if (page.Targets[side].Generated) {
					if (trueEvent != null) {
						Fsm.Event (trueEvent);
					}
				} else {
					if (falseEvent != null) {
						Fsm.Event (falseEvent);
					}
				}
			}
		}
	}
}
