/*
 * PlayMaker action that destroys the texture held in TextureToDestroy and finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Texture)]
    [Tooltip("Destroys a Texture")]
    public class DestroyTexture : FsmStateAction
    {
        [RequiredField]
        public FsmTexture TextureToDestroy;

        public DestroyTexture()
        {
        }

        public override void Reset()
        {
        }

        public override void OnEnter()
        {
            // Unity carries out the destruction after the current update, and the variable is not
            // cleared here.
            GameObject.Destroy(TextureToDestroy.Value);
            Finish();
        }
    }
}
