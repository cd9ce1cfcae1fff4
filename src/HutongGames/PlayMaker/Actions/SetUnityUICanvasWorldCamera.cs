/*
 * Assigns a Camera as a Canvas's worldCamera, once or on every frame when everyFrame is set.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.RenderTexture)]
[Tooltip("Gets the last captured texture of a named coloring page")]
public class SetUnityUICanvasWorldCamera : FsmStateAction
{
    [RequiredField, ObjectType(typeof(Canvas))]
    public FsmObject canvas;
    
    [RequiredField, ObjectType(typeof(Camera))]
    public FsmObject camera;
    
    [Tooltip("Repeat this action every frame. Useful if Activate changes over time.")]
    public bool everyFrame;
    

    public override void Reset()
    {
        canvas = null;
        camera = null;
        everyFrame = false;
    }
    
    public override void OnEnter()
    {
        SetWorldCamera();
        if (!everyFrame)
        {
            Finish();
        }
    }

    public override void OnUpdate()
    {
        SetWorldCamera();
    }

    private void SetWorldCamera()
    {
        // If the camera object is not a Camera, the as-cast gives null, and that null is assigned,
        // clearing the canvas's world camera.
        if (canvas != null && camera != null)
        {
            (canvas.Value as Canvas).worldCamera = camera.Value as Camera;
        }
    }

}
}
