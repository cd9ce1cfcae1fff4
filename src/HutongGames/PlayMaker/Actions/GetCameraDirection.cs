/*
 * PlayMaker action that copies the ColARManager's Vuforia camera direction into cameraDirection.
 * It sets isFrontFacing to true only for the front camera. An output left null is skipped. If no
 * manager exists, it logs a message and finishes.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.ParticleSystem)]
[Tooltip("Gets the Camera Direction")]
public class GetCameraDirection : FsmStateAction
{
    [ObjectType(typeof(Vuforia.CameraDevice.CameraDirection))]
    public FsmEnum cameraDirection;

    public FsmBool isFrontFacing;
    public GetCameraDirection()
    {
    }

    public override void OnEnter()
    {
        if (ColARManager.Instance == null)
        {
            Logger.Log(this, "Cannot Find ColARManager");
            Finish();
            return;
        }

        if (cameraDirection != null)
        {
            cameraDirection.Value = ColARManager.Instance.CameraDirection;
        }

        if (isFrontFacing != null)
        {
            // Any direction value other than CAMERA_FRONT gives false.
            isFrontFacing.Value = ( ColARManager.Instance.CameraDirection == Vuforia.CameraDevice.CameraDirection.CAMERA_FRONT ); 
        }

        Finish();
    }
}
}
