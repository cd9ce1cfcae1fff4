/*
 * PlayMaker action that looks up a page by pageCode through ColARManager and samples a color from
 * its extracted texture at samplePosition, storing the result in color. If the manager is missing,
 * or the code does not resolve to a ColARPage, it only logs a message, and color keeps its
 * previous value.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.ParticleSystem)]
[Tooltip("Gets the last captured texture of a named coloring page")]
public class GetColoringPageColor : FsmStateAction
{
    [RequiredField]
    public string pageCode;

    [RequiredField]
    public FsmVector2 samplePosition;

    [RequiredField]
    [UIHint(UIHint.Variable)]
    public FsmColor color;

    public GetColoringPageColor()
    {
    }

    public override void Reset()
    {
        samplePosition = null;
        color = null;
    }

    public override void OnEnter()
    {
        if (ColARManager.Instance == null)
        {
            Logger.Log(this, "Cannot get texture. No colARManager instance");
            Finish();
            return;
        }

        ColARPage page = ColARManager.Instance.FindPageByCode(pageCode) as ColARPage;
        if (page == null)
        {
            Logger.Log(this, "Cannot get texture. No page for: " + pageCode);
        }
        else
        {
            // The sample starts zeroed and is filled through the ref argument. The third argument
            // is passed as 0.
            Color32 pixelAverage = new Color32();
            page.GetAverageColorFromExtractedTextureNorm(samplePosition.Value.x, samplePosition.Value.y, 0, ref pixelAverage);
            // Assigning a Color32 to a Color scales each channel from 0–255 to 0–1, so 255 becomes
            // 1.0 and 128 becomes about 0.502.
            color.Value = pixelAverage;
        }


        Finish();
    }
}
}
