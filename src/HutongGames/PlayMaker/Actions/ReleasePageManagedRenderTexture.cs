/*
 * Asks a PageRenderTextureManager to release the render texture registered under an id, then sends
 * success or failure. When a manager is given, only that one is tried; otherwise every manager
 * found in the scene is tried in turn until one accepts the id. With everyFrame set, the release
 * is repeated on each update, so the events can fire again.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.RenderTexture)]
public class ReleasePageManagedRenderTexture : FsmStateAction
{
    [RequiredField]
    public FsmString id;
    [Tooltip("Optional - The Page RenderTexture Manager to use")]
    [ObjectType(typeof(PageRenderTextureManager))]
    public FsmObject pageRenderTextureManager;
    public FsmEvent success;
    public FsmEvent failure;
    public bool everyFrame;
	
    public override void Reset()
    {
        id = null;
        pageRenderTextureManager = null;
        success = null;
        failure = null;
        everyFrame = false;
    }
	
    public override void OnUpdate()
    {
        TryReleasePageManagedRenderTexture();
    }

    public override void OnEnter()
    {
        TryReleasePageManagedRenderTexture();

        if (!everyFrame){Finish();}
    }

    private void TryReleasePageManagedRenderTexture()
    {
        //if a certain render texture manger is provided, use that one
        if (pageRenderTextureManager != null && !pageRenderTextureManager.IsNone &&
            pageRenderTextureManager.Value != null)
        {
            // If the given manager refuses the id, no scene search follows, and control falls
            // through to the warning and the failure event.
            if (ReleaseRenderTexture(pageRenderTextureManager.Value as PageRenderTextureManager))
            {
                return;
            }
        }
        else
        {
            //otherwise just search until one is found
            var foundPageRenderTextureManager = UnityEngine.Object.FindObjectsOfType<PageRenderTextureManager>();
            // Stops at the first manager that releases the id, so at most one release happens per
            // call; if the scene has no managers, it goes straight to failure.
            foreach (var testManager in foundPageRenderTextureManager)
            {
                if(ReleaseRenderTexture(testManager))
                    return;
            }
        }
        
        //if we get this far, couldn't release it. Error
        Logger.LogWarning(this, "Could not create Render Texture with ID: " + id.Value);
        Fsm.Event(failure);
    }

    /// <summary>
    /// Sends success itself, so callers only need the returned flag to stop searching.
    /// </summary>
    private bool ReleaseRenderTexture(PageRenderTextureManager manager)
    {
        if (manager.ReleaseRenderTexture(id.Value))
        {
            Fsm.Event(success);
            return true;
        }
        return false;
    }
}
}
