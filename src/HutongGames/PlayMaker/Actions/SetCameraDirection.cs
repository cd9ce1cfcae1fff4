/*
 * Passes a front-or-back flag to ColARManager.SetCameraDirectionFront once; if no manager instance
 * exists, it logs and finishes without changing anything.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory (ActionCategory.RenderTexture)]
[Tooltip("Sets the Camera Direction")]
public class SetCameraDirection : FsmStateAction {

	public FsmBool cameraDirectionFront;
	
	public override void OnEnter ()
	{
		if (ColARManager.Instance == null)
		{
			Logger.Log(this, "Cannot Find ColARManager");
			Finish();
			return;
		}

		ColARManager.Instance.SetCameraDirectionFront(cameraDirectionFront.Value);
		Finish ();
	}
}
}
