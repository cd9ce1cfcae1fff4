/*
 * Copies an object variable into a texture variable, once or on every frame when everyFrame is
 * set.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Variable)]
	[Tooltip("Sets the value of an Object Variable.")]
	public class SetFSMTextureValue : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
        public FsmTexture texture;
	
		[RequiredField]
		public FsmObject objectVariable;
		
		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void Reset()
		{
            texture = null;
            objectVariable = null;
			everyFrame = false;
		}

        public override void OnEnter()
        {
            // The as-cast gives null when the object is not a Texture, so a non-texture clears the
            // texture variable instead of throwing.
            Texture obj = objectVariable.Value as Texture;
            texture.Value = obj;
            if (!everyFrame)
                Finish();
        }

        public override void OnUpdate()
        {
            Texture obj = objectVariable.Value as Texture;
            texture.Value = obj;
        }
	}
}
