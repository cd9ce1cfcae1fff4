/*
 * Holds the display widgets for one submission; clicking its view-online button passes the stored
 * submissionCode to the first DotDayUI found in the scene.
 */
using UnityEngine;

public class DotDaySubmissionItem : MonoBehaviour {

	public string submissionCode;
	public UITexture dotTexture;
	public UILabel nameLabel;
	public UILabel captionLabel;
	public UILabel codeLabel;

	public GameObject viewOnlineButtonGO;

	private void Start () {
		UIEventListener.Get(viewOnlineButtonGO).onClick += OnViewOnlineButtonClicked;
	}

	private void Update () {

	}

	private void OnViewOnlineButtonClicked (GameObject sender) {
		FindObjectOfType< DotDayUI >().ViewSubmissionOnline(submissionCode);
	}
}
