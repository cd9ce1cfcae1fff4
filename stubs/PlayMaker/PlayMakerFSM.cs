// Stand-in for PlayMaker's PlayMakerFSM component: owns an Fsm, runs it each frame and routes events to it.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	static readonly List<PlayMakerFSM> fsmList = new List<PlayMakerFSM>();

	[SerializeField] Fsm fsm = new Fsm();
	[System.NonSerialized] bool started;

	public Fsm Fsm => fsm;

	void Awake()
	{
		fsm.Clear();
	}

	void OnEnable()
	{
		fsmList.Add(this);
		// As PlayMaker's default "reset on disable": a re-enabled FSM starts over.
		if (started)
		{
			fsm.Start();
		}
	}

	void Start()
	{
		started = true;
		fsm.Init(this);
		fsm.Start();
	}

	void Update()
	{
		fsm.Update();
	}

	void OnDisable()
	{
		fsmList.Remove(this);
		fsm.Stop();
	}

	public void SendEvent(string eventName)
	{
		fsm.Event(eventName);
	}

	public static void BroadcastEvent(string eventName)
	{
		foreach (PlayMakerFSM f in fsmList.ToArray())
		{
			f.fsm.Event(eventName);
		}
	}
}

// Stand-in for PlayMaker's PlayMakerGUI component (draws FSM labels in the editor; nothing here).
public class PlayMakerGUI : MonoBehaviour
{
}
