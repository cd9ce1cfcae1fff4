/*
 * Wires a history item's view-online button to pass its stored submissionCode to
 * ViewSubmissionOnline on the first PumpkinCarvingUI found in the scene.
 */
using UnityEngine;

public class PumpkinCarvingSubmissionItem : MonoBehaviour {

    public string submissionCode;

    public UITexture dotTexture;
    public UILabel nameLabel;
    public UILabel captionLabel;
    public UILabel codeLabel;

    public GameObject viewOnlineButtonGO;

    private void Start() {

        UIEventListener.Get(viewOnlineButtonGO).onClick += OnViewOnlineButtonClicked;
    }

    private void OnViewOnlineButtonClicked(GameObject sender) {
        FindObjectOfType<PumpkinCarvingUI>().ViewSubmissionOnline(submissionCode);
    }
}
