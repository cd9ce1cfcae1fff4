/*
 * Forwards NGUI fall-through presses and drags straight to PlayMaker FSMs as touch, release and
 * drag events, together with the last event position.
 */
using UnityEngine;

public class StudioManagerSimple : MonoBehaviour
{	
	void Start()
	{
		UICamera.fallThrough = this.gameObject;
	}

	void OnPress(bool isDown)
	{
		if (isDown)
		{
			Logger.Log(this, "Touch: " + UICamera.lastEventPosition.x + ", " + UICamera.lastEventPosition.y);
			PlayMakerCustomUtils.BroadcastFSMEvent("touch", UICamera.lastEventPosition);
		}
		else
		{
			PlayMakerCustomUtils.BroadcastFSMEvent("release", UICamera.lastEventPosition);
		}
	}

	void OnDrag(Vector2 delta)
	{
		Logger.Log(this, "Sending FSM event: drag");
		PlayMakerCustomUtils.BroadcastFSMEvent("drag", UICamera.lastEventPosition);
	}
}
