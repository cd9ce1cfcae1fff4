/*
 * Sets the layer of the target object and, when children is set, of every descendant too.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.GameObject)]
	[Tooltip("Sets the layer and the layer of its children too")]
	public class SetLayerRecursive : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[UIHint(UIHint.Layer)]
		public int layer;

		public bool children;
		
		public override void Reset()
		{
			gameObject = null;
			layer = 0;
			children = false;
		}
		
		public override void OnEnter()
		{
			DOSetLayer();
		}

		public void DOSetLayer()
		{
			GameObject go = base.Fsm.GetOwnerDefaultTarget(gameObject);
			
			if (go == null)
			{
				return;
			}

			go.layer = layer;
			
			if (children)
			{
				// Passing true includes inactive children; the array also holds the root's own
				// Transform, so the root's layer is set a second time.
				Transform[] ts = go.GetComponentsInChildren<Transform>(true);
				for (int i = 0; i < ts.Length; i++)
				{
					ts[i].gameObject.layer = layer;
				}
			}

			Finish();
		}
	}
}
