using UnityEngine;

public class NGUIEventsToFSM : MonoBehaviour {
	public PlayMakerFSM fsm;

	// Use this for initialization
	void Start () {
		if (fsm == null) {
			fsm = GetComponent<PlayMakerFSM> ();
		}
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// NGUI sends OnPress; press and release map to FSM events "OnPress" and "OnRelease".
	/// </summary>
	void OnPress(bool isDown) {
		if (fsm == null) {			
			return;
		}

		if (isDown) {
			fsm.Fsm.Event ("OnPress");
		} else {
			fsm.Fsm.Event ("OnRelease");
		}
	}
}
