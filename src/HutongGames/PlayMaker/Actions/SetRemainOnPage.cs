/*
 * Finds a ColAR page by its code and sets whether to remain on that page, and whether that setting
 * resets when tracking of the page is found again. A missing manager or page is logged, and the
 * action still finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.RenderTexture)]
[Tooltip("Gets the last captured texture of a named coloring page")]
public class SetRemainOnPage : FsmStateAction
{
    [RequiredField]
    public string pageCode;
    [RequiredField] 
    public FsmBool remain;
    [RequiredField] 
    public FsmBool resetWhenPageTrackingFound; 
    public override void Reset()
    {
        pageCode = null;
        remain = null;
        resetWhenPageTrackingFound= false;
    }

    public override void OnEnter()
    {
        if (ColARManager.Instance == null)
        {
            Logger.Log(this, "Cannot get texture. No colARManager instance");
            Finish();
            return;
        }

        ColARTarget targetPage = ColARManager.Instance.FindPageByCode(pageCode);
        if (targetPage == null)
        {
            Logger.Log(this, "No page for: " + pageCode);
        }
        else
        {
          
          targetPage.remainOnPage  = remain.Value;
          // Both flags are written together, so one call sets the remain state and its reset rule
          // at once.
          targetPage.resetRemainOnPageWhenTrackingFound  = resetWhenPageTrackingFound.Value;
        }

        Finish();
    }
}
}
