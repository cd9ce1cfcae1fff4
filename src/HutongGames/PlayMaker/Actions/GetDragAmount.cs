using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Vector3)]
	[Tooltip ("Get's the Direction (Forward, Up, Right) Vector of the Transform")]
	public class GetDragAmount : FsmStateAction {
		
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[UIHint (UIHint.Variable)]
		public FsmVector3 touchDownWorldPosition;

		public FsmVector2 currentTouchScreenPosition;

		[UIHint (UIHint.Variable)]
		public FsmFloat dragAmount;

		public bool everyFrame;
		
		public override void Reset() {
			gameObject = null;
			touchDownWorldPosition = null;
			currentTouchScreenPosition = null;
			dragAmount = null;
			everyFrame = false;			
		}

		public override void OnEnter() {
			DoGetDragAmount ();			

			if (!everyFrame) {
				Finish ();
			}
		}

		public override void OnUpdate() {			
			DoGetDragAmount ();
		}

		void DoGetDragAmount() {
			// The owner object only gates the calculation, since nothing below reads its
			// transform. Camera.main must exist while this runs.
			GameObject go = Fsm.GetOwnerDefaultTarget (gameObject);			
			if (go == null) {
				return;
			}

			Vector3 diff = Camera.main.transform.position - touchDownWorldPosition.Value;
			Vector3 planeNormal = diff.normalized; // the orthonormal, since the camera is perpendicular with the table

			// now we take the down vector and project it onto the plane and make it orthonormal as well.
			Vector3 upOrthonormal = Vector3.Cross(planeNormal, Vector3.up);
			Vector3 rightOrthonormal = Vector3.Cross(upOrthonormal, planeNormal);

			// This is used as the depth in front of the camera when the current touch is
			// unprojected.
			float triangleHeight = diff.magnitude;

			// we now take the current touch position, which is in screen space, and obtain a point
			// that represents where it is touching on the table in world space
			// we do this by taking the camera position and unprojecting the current screen touch position,
			// with the triangle height being the z value.
			Vector3 currentTouchWorldPos = Camera.main.ScreenToWorldPoint(new Vector3(currentTouchScreenPosition.Value.x, currentTouchScreenPosition.Value.y, triangleHeight));                
						
			// now, let's obtain that drag vector
			Vector3 dragVector = currentTouchWorldPos - touchDownWorldPosition.Value;

			// project it onto the orthonormal we just calculated for the plane (the far side)
			Vector3 projectedDragVector = Vector3.Project(dragVector, upOrthonormal);

			float dragAmountF = projectedDragVector.magnitude;

			// figure out if it's negative or positive			
			if(Vector3.Dot(projectedDragVector.normalized, upOrthonormal) > 0) {
				dragAmountF = -dragAmountF;
			}

			dragAmount.Value = dragAmountF;
		}
	}
}
