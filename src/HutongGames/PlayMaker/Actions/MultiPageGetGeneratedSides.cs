/*
 * Queries once which of the six sides of a multi-page AR marker have been generated. It resolves
 * the page by code through the ColARManager singleton and copies each side's Generated flag into
 * the matching Bool variable. A missing manager, a missing code or an unknown page is logged and
 * ends the action with the outputs untouched.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip ("Gets which sides in a multipage marker have been generated")]
	public class MultiPageGetGeneratedSides : FsmStateAction {
		[RequiredField]
		public FsmString pageCode;

		public FsmBool LeftGenerated;
		public FsmBool RightGenerated;
		public FsmBool TopGenerated;
		public FsmBool BottomGenerated;
		public FsmBool FrontGenerated;
		public FsmBool BackGenerated;

		public override void Reset() {
			LeftGenerated = null;
			RightGenerated = null;
			TopGenerated = null;
			BottomGenerated = null;
			FrontGenerated = null;
			BackGenerated = null;
		}

		public override void OnEnter() {
			if (ColARManager.Instance == null) {
				Logger.Log (this, "Cannot get generated sides. No colARManager instance");
				Finish ();
				return;
			}

			if (pageCode == null) {
				Logger.LogWarning (this, "Cannot get generated sides, there is no page code supplied");
				Finish ();
				return;
			}

			// The cast yields null when the code matches a page that is not a ColARMultiPage,
			// which is then handled like an unknown code.
			var page = ColARManager.Instance.FindPageByCode (pageCode.Value) as ColARMultiPage;
			
			if (page == null) {				
				Logger.Log (this, "Cannot get generated sides. No page for: " + pageCode.Value);
			} else {
				// Each output is written only when assigned, so unneeded sides can be left empty.
				if (LeftGenerated != null) {
					LeftGenerated.Value = page.Targets [ColARMultiPage.enumSides.Left].Generated;
				}

				if (RightGenerated != null) {
					RightGenerated.Value = page.Targets [ColARMultiPage.enumSides.Right].Generated;
				}

				if (TopGenerated != null) {
					TopGenerated.Value = page.Targets [ColARMultiPage.enumSides.Top].Generated;
				}

				if (BottomGenerated != null) {
					BottomGenerated.Value = page.Targets [ColARMultiPage.enumSides.Bottom].Generated;
				}

				if (FrontGenerated != null) {
					FrontGenerated.Value = page.Targets [ColARMultiPage.enumSides.Front].Generated;
				}

				if (BackGenerated != null) {
					BackGenerated.Value = page.Targets [ColARMultiPage.enumSides.Back].Generated;
				}
			}

			// The action finishes in the same frame on every path.
			Finish ();
		}
	}
}
