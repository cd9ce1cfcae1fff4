/*
 * PlayMaker action that stores Animator.StringToHash of inputString in storeHash. It does this
 * once on entry, or every frame when everyFrame is set.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Animator")]
	[Tooltip("Gets the has of the specified string.")]
    public class GetAnimatorHash : FsmStateAction
    {
		public FsmString inputString;
		[RequiredField]
        [UIHint(UIHint.Variable)]
		public FsmInt storeHash;
        public bool everyFrame;

        public GetAnimatorHash()
        {
        }

        public override void Reset()
		{
			inputString = null;
			storeHash = null;
			everyFrame = false;
        }

        public override void OnEnter()
        {
			GoGetHash();

			// With everyFrame set, the action stays running, so OnUpdate keeps the hash current if
			// inputString changes.
			if (!everyFrame)
			{
                Finish();
            }
        }

        public override void OnUpdate()
		{
			GoGetHash();
        }

		void GoGetHash()
		{
			storeHash.Value = Animator.StringToHash(inputString.Value);
		}
    }
}
