/*
 * PlayMaker action that stores the last texture of the page found by pageCode in the texture
 * variable. It also adds a DestroyTextureOnDestroy component, initialised with that texture, to
 * the FSM's GameObject. If the manager or the page is missing, it only logs a message and
 * finishes.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.ParticleSystem)]
[Tooltip("Gets the last captured texture of a named coloring page")]
public class GetColoringPageLastTexture : FsmStateAction
{
    [RequiredField]
    public string pageCode;

    [RequiredField]
    [UIHint(UIHint.Variable)]
    public FsmTexture texture;

    public GetColoringPageLastTexture()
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

        ColARPage page = ColARManager.Instance.FindPageByCode(pageCode) as ColARPage;
        if (page == null)
        {
            Logger.Log(this, "Cannot get texture. No page for: " + pageCode);
        }
        else
        {
            texture.Value = page.GetLastTexture();
            // A new component is added on every entry, one per texture fetched. The as cast passes
            // null when the texture is not a Texture2D.
            Fsm.GameObject.AddComponent<DestroyTextureOnDestroy>().Init( texture.Value as Texture2D );
        }

        Finish();
    }
}
}
