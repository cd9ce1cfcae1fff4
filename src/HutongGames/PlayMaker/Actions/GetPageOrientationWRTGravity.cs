/*
 * Classifies how the active AR page's marker is oriented relative to gravity and stores the result
 * both as an enum and as a laying-down flag. It caches the Vuforia behaviour and the page's
 * trackable transform on entry and recomputes once or every frame from those cached references.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Vector3)]
	[Tooltip ("Gets the Orientation of the page with respect to Gravity")]
	public class GetPageOrientationWRTGravity : FsmStateAction {
		[UIHint (UIHint.Variable)]
		[ObjectType(typeof(CalculateMarkerOrientation.MarkerOrientation))]
		public FsmEnum Orientation;

		[UIHint (UIHint.Variable)]
		public FsmBool isLayingDown;

		public bool everyFrame;

		Transform trackableTransform;
		Vuforia.VuforiaBehaviour vuforiaBehaviour;

		public override void Reset() {						
		}

		public override void OnEnter() {
			Input.gyro.enabled = true;

			if (ColARManager.Instance != null) {
				vuforiaBehaviour = ColARManager.Instance.vuforiaBehaviour;

				if (ColARManager.Instance.ActivePage != null) {
					trackableTransform = ColARManager.Instance.ActivePage.GetTrackableTransform ();
				}
			}

			GetOrientationToGravity ();

			if (!everyFrame) {
				Finish ();
			}
		}			

		public override void OnUpdate() {				
			GetOrientationToGravity ();
		}

		void GetOrientationToGravity() {
			// Missing references leave both outputs unchanged.
			if (vuforiaBehaviour != null && trackableTransform != null) {
				var orientation = CalculateMarkerOrientation.CalculateOrientation (vuforiaBehaviour.transform, trackableTransform);

				if (Orientation != null) {
					Orientation.Value = orientation;
				}

				if (isLayingDown != null) {
					// Laying down means either on-ground orientation, face up or upside down; any
					// other orientation gives false.
					isLayingDown.Value = orientation == CalculateMarkerOrientation.MarkerOrientation.OnGround || orientation == CalculateMarkerOrientation.MarkerOrientation.OnGroundUpsideDown;
				}
			}
		}
	}
}
