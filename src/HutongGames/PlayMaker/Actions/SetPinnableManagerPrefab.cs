/*
 * Stores a prefab reference in PinningManager.Instance.pinnablePrefab; if no manager exists, it
 * logs and finishes without changing anything.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.RenderTexture)]
[Tooltip("Gets the last captured texture of a named coloring page")]
public class SetPinnableManagerPrefab : FsmStateAction
{
    [RequiredField]
    public FsmGameObject gamePrefab;


    public override void Reset()
    {
        gamePrefab = null;
    }

    public override void OnEnter()
    {
        if (PinningManager.Instance == null)
        {
            Logger.Log(this, "No PinningManager instance");
            Finish();
            return;
        }

        // The variable's value is stored as it is, so a null value clears the prefab.
        PinningManager.Instance.pinnablePrefab = gamePrefab.Value;
        



        Finish();
    }
}
}
