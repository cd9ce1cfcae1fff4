/*
 * PlayMaker action that sets Exists to the result of LastTextureExists for the page found by
 * pageCode. If there is no ColARManager, or no matching ColARPage, it writes false and logs a
 * message, so a failed lookup never leaves an earlier true in place.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.ParticleSystem)]
[Tooltip("Gets the last captured texture of a named coloring page")]
public class GetColoringPageLastTextureExists : FsmStateAction
{
    [RequiredField]
    public string pageCode;

    [RequiredField]
    [UIHint(UIHint.Variable)]
    public FsmBool Exists;

    public GetColoringPageLastTextureExists()
    {
    }

    public override void Reset()
    {
        // Reset clears the flag only when the variable is bound, because it may still be null at
        // this point.
        if (Exists != null)
        {
            Exists.Value = false;
        }
    }

    public override void OnEnter()
    {
        if (ColARManager.Instance == null)
        {
            Logger.Log(this, "Cannot get texture. No colARManager instance");
            Exists.Value = false;
            Finish();
            return;
        }

        ColARPage page = ColARManager.Instance.FindPageByCode(pageCode) as ColARPage;
        if (page == null)
        {
            Exists.Value = false;
            Logger.Log(this, "Cannot get texture. No page for: " + pageCode);            
        }
        else if (Exists != null)
        {
            Exists.Value = page.LastTextureExists();
        }

        Finish();
    }
}
}
