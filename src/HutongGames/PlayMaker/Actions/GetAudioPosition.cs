/*
 * PlayMaker action that reads the playback time of the AudioSource on the target GameObject into
 * storeResult. Both entry and update call DoGetPosition, so with everyFrame set the value follows
 * playback frame by frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Audio)]
	[Tooltip("Gets the Audio Clip position.")]
    public class GetAudioPosition : FsmStateAction
    {
		[RequiredField]
		[CheckForComponent(typeof(AudioSource))]
		[Tooltip("The GameObject with the AudioSource component.")]
		public FsmOwnerDefault gameObject;

        [RequiredField]
        [UIHint(UIHint.Variable)]
		public FsmFloat storeResult;

		public bool everyFrame;

        public GetAudioPosition()
        {
        }

        public override void Reset()
		{
            gameObject = null;
			storeResult = null;
			everyFrame = false;
        }

        public override void OnEnter()
        {
			DoGetPosition();

			if (!everyFrame)
				Finish();
        }

        public override void OnUpdate()
		{
			DoGetPosition();
        }

		void DoGetPosition()
		{
			// Resolves the owner-default reference, which is either the FSM's own GameObject or
			// one chosen in the action.
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                var aud = go.GetComponent<AudioSource>();
                if (aud != null)
                {
					storeResult.Value = aud.time;
					return;
				}
			}

			// A missing GameObject or AudioSource writes 0, so storeResult is written on every
			// call and never keeps a value from an earlier read.
			storeResult.Value = 0;
        }
    }
}
