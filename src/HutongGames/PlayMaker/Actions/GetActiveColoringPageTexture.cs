/*
 * PlayMaker action that copies the extracted texture of the ColARManager's active page into the
 * texture variable. If no manager exists, or the active page is not a ColARPage, it only logs a
 * message and finishes, and the variable keeps its previous value.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.ParticleSystem)]
[Tooltip("Gets the last captured texture of a named coloring page")]
public class GetActiveColoringPageTexture : FsmStateAction
{
    [RequiredField]
    [UIHint(UIHint.Variable)]
    public FsmTexture texture;

    public GetActiveColoringPageTexture()
    {
    }

    public override void Reset()
    {
        texture = null;
    }

    public override void OnEnter()
    {
        if (ColARManager.Instance == null)
        {
            Logger.Log(this, "Cannot get texture. No colARManager instance");
            Finish();
            return;
        }

        // The as cast gives null when there is no active page and also when the page is of another
        // type, so both cases take the log branch.
        ColARPage page = ColARManager.Instance.ActivePage as ColARPage;
        if (page == null)
        {
            Logger.Log(this, "Cannot get texture. No active page.");
        }
        else
        {
            texture.Value = page.ExtractedTexture;
        }

        Finish();
    }
}
}
