using UnityEngine;

public class PlayMakerGuiDisabler : MonoBehaviour {
    private void Start() {
		// only one instance of PlayMakerGUI is needed. it will be instantiated automatically if there isn't one already.
		// this usually happens in the Play Scene when we instantiate an FSM
		// it doesn't seem possible to set PlayMakerGUI to be instantiated before this script, so to avoid the  player 
		// seeing flickering as PlayMakerGUI.Start instantiates then destorys itself, we'll just disable it as soon as its available!
        var playmakerGUI = UnityEngine.Object.FindObjectOfType<PlayMakerGUI>();
        
        // If no PlayMakerGUI exists yet, nothing is disabled and there is no later retry.
        if (playmakerGUI != null) {
            playmakerGUI.enabled = false;
        }
        
        // Only this helper object is destroyed; the disabled component stays.
        Destroy (gameObject);
    }
}
