/*
 * PlayMaker action that builds a shareable image in one step. It creates a ShareableImageCreator
 * from the material, font texture and font map, passes it the background image, foreground image
 * and text, and stores the resulting texture in the required ShareableImage variable.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Texture)]
    [Tooltip("Creates a Shareable Image")]
    public class CreateShareableImage : FsmStateAction
    {
        [RequiredField]
        public FsmTexture ShareableImage;

        public FsmMaterial ShareableImageMaterial;
        public FsmTexture FontTexture;
        public TextAsset FontMap;
        public FsmTexture BackgroundImage;
        public FsmTexture ForegroundImage;
        public FsmString Text;

        public CreateShareableImage()
        {
        }

        public override void Reset()
        {
        }

        public override void OnEnter()
        {
            // The font, background and foreground textures are cast with as, so any texture that
            // is not a Texture2D is passed on as null.
            ShareableImageCreator shareableImageCreator =
                new ShareableImageCreator(
                    ShareableImageMaterial.Value,
                    FontTexture.Value as Texture2D,
                    FontMap);
    
            ShareableImage.Value = shareableImageCreator.GetShareableImageScreenshot(
                BackgroundImage.Value as Texture2D, 
                ForegroundImage.Value as Texture2D, 
                Text.Value);
            Finish();

        }
    }
}
