using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Vector3)]
	[Tooltip("Calculate the vertical drag amount of the game object being manipulated.")]
	public class GetDragAmountVertical : FsmStateAction
	{	
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[UIHint(UIHint.Variable)]
		public FsmVector3 touchDownWorldPosition;

		public FsmVector2 currentTouchScreenPosition;

		[UIHint(UIHint.Variable)]
		public FsmFloat dragAmount;

		public bool everyFrame;
		
		public override void Reset()
		{
			gameObject = null;
			touchDownWorldPosition = null;
			currentTouchScreenPosition = null;
			dragAmount = null;
			everyFrame = false;
		}
		
		public override void OnEnter()
		{
			DoGetDragAmount();
			
			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			DoGetDragAmount();
		}
		
		void DoGetDragAmount()
		{
			// The owner object only gates the calculation, and Camera.main must exist.
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go == null)
			{
				return;
			}
			
			Vector3 diff = Camera.main.transform.position - touchDownWorldPosition.Value;
			Vector3 planeNormal = diff.normalized; // the orthonormal, since the camera is perpendicular with the table
			
			// now we take the down vector and project it onto the plane and make it orthonormal as well.
			Vector3 upOrthonormal = Vector3.Cross(planeNormal, Vector3.up);
			// This is perpendicular to both the plane normal and upOrthonormal.
			Vector3 rightOrthonormal = Vector3.Cross(upOrthonormal, planeNormal);
			
			// This is used as the depth in front of the camera when unprojecting the current
			// touch.
			float triangleHeight = diff.magnitude;

			// we now take the current touch position, which is in screen space, and obtain a point
			// that represents where it is touching on the table in world space
			// we do this by taking the camera position and unprojecting the current screen touch position,
			// with the triangle height being the z value.
			Vector3 currentTouchWorldPos = Camera.main.ScreenToWorldPoint(new Vector3(currentTouchScreenPosition.Value.x, currentTouchScreenPosition.Value.y, triangleHeight));
			
			// now, let's obtain that drag vector
			Vector3 dragVector = currentTouchWorldPos - touchDownWorldPosition.Value;
			
			// project it onto the orthonormal we just calculated for the plane (make sure to use right orthonormal for vertical, since up orthonormal is down for vertical!)
			Vector3 projectedDragVector = Vector3.Project(dragVector, rightOrthonormal);

			float dragAmountF = projectedDragVector.magnitude;
			
			// figure out if it's negative or positive			
			if(Vector3.Dot(projectedDragVector.normalized, rightOrthonormal) < 0)
			{
				dragAmountF = -dragAmountF;
			}
			
			dragAmount.Value = dragAmountF;
		}
	}
}
