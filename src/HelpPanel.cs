/*
 * Pressing down on the close button hides the play-help overlay through the UI controller.
 */
using UnityEngine;

public class HelpPanel : MonoBehaviour {
	public GameObject closeButtonGO, printGroupGO, colorGroupGO, playGroupGO;
	
	#region Unity methods
	
	void Start () {
		UIEventListener.Get(closeButtonGO).onPress += (GameObject go, bool state) => { 
			if(state) UIController.Instance.SetPlayHelpOverlayVisible(false); 
		};
	}
	
	void Update () {
		
	}	
	#endregion
}
