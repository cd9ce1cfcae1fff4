/*
 * PlayMaker action that builds the folder path of a coloring page's pack and stores it in
 * dataPath. It joins PagePackManager's dlcDirectory with the page's pagePackCode. The page is
 * found by pageCode through ColARManager; if the manager or the page is missing, it only logs a
 * message.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using System.IO;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.ParticleSystem)]
[Tooltip("Gets the data path for named coloring page")]
public class GetColoringPageDataPath : FsmStateAction
{
    [RequiredField]
    public string pageCode;

    [RequiredField]
    public FsmString dataPath;

    public GetColoringPageDataPath()
    {
    }

    public override void Reset()
    {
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
            // Path.Combine adds the platform separator between the two parts. For example, "Packs"
            // and "A1" give "Packs/A1" on Unix-like systems.
            dataPath.Value = Path.Combine( PagePackManager.Instance.dlcDirectory, page.GetPageInfo().pagePackCode );
        }

        Finish();
    }
}
}
