/*
 * Casts a physics ray from the main camera through a screen point and reports the first collider
 * hit into FSM variables and an event. OnEnter runs one cast and then finishes, so the action does
 * not repeat each frame. The RaycastHit is also stored on the Fsm, and the hit point, normal and
 * distance are read back from that shared copy.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Physics)]
	[Tooltip("Screen ray cast")]
	public class RaycastFromScreen : FsmStateAction
	{
		[Tooltip("Start ray at a vector3 world position. \nOr use Game Object parameter.")]
		public FsmVector2 fromPosition;

		[ActionSection("Result")]
		
		[Tooltip("Event to send if the ray hits an object.")]
		[UIHint(UIHint.Variable)]
		public FsmEvent hitEvent;

		[Tooltip("Set a bool variable to true if hit something, otherwise false.")]
		[UIHint(UIHint.Variable)]
		public FsmBool storeDidHit;

		[Tooltip("Store the game object hit in a variable.")]
		[UIHint(UIHint.Variable)]
		public FsmGameObject storeHitObject;

		[UIHint(UIHint.Variable)]
		[Tooltip("Get the world position of the ray hit point and store it in a variable.")]
		public FsmVector3 storeHitPoint;

		[UIHint(UIHint.Variable)]
		[Tooltip("Get the normal at the hit point and store it in a variable.")]
		public FsmVector3 storeHitNormal;

		[UIHint(UIHint.Variable)]
		[Tooltip("Get the distance along the ray to the hit point and store it in a variable.")]
		public FsmFloat storeHitDistance;

		[UIHint(UIHint.Layer)]
		[Tooltip("Pick only from these layers.")]
		public FsmInt[] layerMask;

		[Tooltip("Invert the mask, so you pick from all layers except those defined above.")]
		public FsmBool invertMask;

		[ActionSection("Filter")]
        
		[Tooltip("Whether to use a layermask or not.")]
		public FsmBool useLayerMask = false; // use mask
		
		public override void Reset()
		{
			// UseVariable = true makes this field expect an FSM variable rather than a typed-in
			// constant.
			fromPosition = new FsmVector2{ UseVariable = true };
			hitEvent = null;
			storeDidHit = null;
			storeHitObject = null;
			storeHitPoint = null;
			storeHitNormal = null;
			storeHitDistance = null;

			useLayerMask = false; // use mask
			layerMask = new FsmInt[0];
			invertMask = false;
		}

		public override void OnEnter()
		{
			DoRaycast();

			Finish();
		}

		void DoRaycast()
		{
			Ray ray = Camera.main.ScreenPointToRay(fromPosition.Value);

			RaycastHit hitInfo;
			// Both branches use a ray of infinite length; only the layer filter differs.
			if (useLayerMask.Value) {
				Physics.Raycast(ray, out hitInfo, Mathf.Infinity, ActionHelpers.LayerArrayToLayerMask(layerMask, invertMask.Value));
			} else {
				Physics.Raycast(ray, out hitInfo, Mathf.Infinity);
			}
			// Store the hit info in the Fsm so it can be used in other actions
			Fsm.RaycastHitInfo = hitInfo;
			
			// A miss leaves hitInfo at its default value, whose collider is null, so this null
			// check is the hit test.
			bool didHit = hitInfo.collider != null;
			storeDidHit.Value = didHit;			
						
			// Init Store Results Here, so we get null if no hit.
			storeHitObject.Value = null;
			
			// On a miss, point, normal and distance keep whatever they held before, only the
			// object is cleared above, and hitEvent is not sent.
			if (didHit)	{
				storeHitObject.Value = hitInfo.collider.gameObject;
				storeHitPoint.Value = Fsm.RaycastHitInfo.point;
				storeHitNormal.Value = Fsm.RaycastHitInfo.normal;
				storeHitDistance.Value = Fsm.RaycastHitInfo.distance;
				Fsm.Event(hitEvent);
			}
		}
	}
}
