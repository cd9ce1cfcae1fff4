/*
 * Replaces PinningManager's pinnablePrefabMaterialsToTexture with a new list built from the
 * materials array, or logs and finishes when no manager exists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.RenderTexture)]
[Tooltip("Gets the last captured texture of a named coloring page")]
public class SetPinnableManagerPrefabMaterialsToTexture : FsmStateAction
{
    [RequiredField]
    [ArrayEditor(VariableType.Material)]

    public FsmArray materials;

    public override void Reset()
    {
    }

    public override void OnEnter()
    {
        if (PinningManager.Instance == null)
        {
            Logger.Log(this, "No PinningManager instance");
            Finish();
            return;
        }

        // A fresh list is assigned before filling, so earlier entries are dropped rather than
        // added to, and an empty array leaves an empty list. Items that are not a Material become
        // null entries.
        PinningManager.Instance.pinnablePrefabMaterialsToTexture = new List<Material>();
		
        foreach (var mat in materials.Values)
        {
            PinningManager.Instance.pinnablePrefabMaterialsToTexture.Add(mat as Material);
        }

        



        Finish();
    }

}
}
