/*
 * Writes a gravity vector expressed relative to the active AR page's tracked target. On entry it
 * caches the Vuforia behaviour and the page's trackable transform from the ColARManager singleton,
 * then computes once or every frame from those cached references. They are not refreshed after
 * entry, so a change of active page only takes effect when the state is entered again.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Vector3)]
	[Tooltip ("Gets the Gravity Vector with respect to the Active Page")]
	public class GetGravityVectorWRTPage : FsmStateAction {
		[RequiredField]
		[UIHint (UIHint.Variable)]
		public FsmVector3 GravityVector;					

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

			GetGravityVector ();

			if (!everyFrame) {
				Finish ();
			}
		}			

		public override void OnUpdate() {				
			GetGravityVector ();			
		}

		void GetGravityVector() {
			// When either cached reference is missing, GravityVector keeps its previous value.
			if (vuforiaBehaviour != null && trackableTransform != null) {
				Quaternion relativeOrientation;
				CalculateMarkerOrientation.CalculateOrientation (vuforiaBehaviour.transform, trackableTransform, out relativeOrientation);

				// Rotates world down by the inverse of the camera-to-marker orientation, then
				// normalizes and scales, so the output always has length 9.8 whatever the
				// rotation.
				Vector3 rotatedGravityVector = (Quaternion.Inverse (relativeOrientation) * -Vector3.up).normalized * 9.8f;

				GravityVector.Value = rotatedGravityVector;
			}
		}
	}
}
