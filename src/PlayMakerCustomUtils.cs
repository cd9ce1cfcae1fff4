using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Sends PlayMaker events to the FSMs of one object and its children, or to every FSM with a screen
/// position as the event data.
/// </summary>
public static class PlayMakerCustomUtils
{
	public static void BroadcastFSMEvent(string eventName, GameObject go)
	{
		foreach (PlayMakerFSM fsm in go.GetComponentsInChildren<PlayMakerFSM>())
		{
			fsm.SendEvent(eventName);
		}
	}

	public static void BroadcastFSMEvent(string eventName, Vector2 position)
	{
		Fsm.EventData.Vector2Data = position;
		PlayMakerFSM.BroadcastEvent(eventName);
	}
}
