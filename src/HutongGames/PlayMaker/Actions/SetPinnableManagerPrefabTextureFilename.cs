/*
 * Copies a filename string into PinningManager.Instance.pinnablePrefabTextureFilename; if the
 * manager is absent, it logs and finishes without changing anything.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.RenderTexture)]
[Tooltip("Gets the last captured texture of a named coloring page")]
public class SetPinnableManagerPrefabTextureFilename : FsmStateAction
{
    [RequiredField]
    public FsmString texturefilename;

    public override void Reset()
    {
        texturefilename = null;
    }

    public override void OnEnter()
    {
        if (PinningManager.Instance == null)
        {
            Logger.Log(this, "No PinningManager instance");
            Finish();
            return;
        }

        // The string is stored as given, with no path or extension added.
        PinningManager.Instance.pinnablePrefabTextureFilename = texturefilename.Value;
        



        Finish();
    }

}
}
