/*
 * Builds a popup list of language options from the localization manager. After each table
 * reposition it centers the list and sizes the background to fit. It closes when the fullscreen
 * collider is pressed or 0.4 s after a choice. A choice goes through the UI controller when one
 * exists, else straight to the localization manager.
 */
using UnityEngine;
using System.Collections;

public class LanguageSelectionPanel : MonoBehaviour {
	public UITable languageOptionTable;
	public GameObject languageOptionPrefab;
	
	public GameObject panelContentsGO;
	
	public UISprite backgroundSprite;
	
	public GameObject fullscreenCollider;
	
	private bool isVisible = false;
	
	#region Unity methods
	
	void Start () {
		transform.localPosition = Vector3.zero;
		languageOptionTable.onReposition += () => { ArrangeTable(); };
		
		UIEventListener.Get(fullscreenCollider).onPress += (GameObject go, bool state) => { 
			if(state) SetPanelVisible(false);
		};
	}
	
	#endregion
	
	private void ArrangeTable() {
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(languageOptionTable.transform);
		// Offsetting by minus half the width and plus half the height centers the table's bounds
		// on the origin.
		languageOptionTable.transform.localPosition = new Vector3(-b.size.x/2, +b.size.y/2, 0);
		backgroundSprite.height = (int)b.size.y + 50;
		backgroundSprite.transform.localPosition = new Vector3(0, -20, 0);
	}
	
	private bool closing = false; 
	
	public void PopulateLanguageLists() {
		Logger.Log(this, "Populating language lists");
		
		// destroy existing children
		foreach(Transform t in languageOptionTable.transform) {
			// Unity defers Destroy to the end of the frame, so the old options still exist while
			// the new ones are added.
			Destroy(t.gameObject);
		}
		
		// populate toggle set
		foreach(LocalizationManager.LanguageInfo li in LocalizationManager.Instance.languages.Values) {
			GameObject go = NGUITools.AddChild(languageOptionTable.gameObject, languageOptionPrefab);
			LanguageOption langOption = go.GetComponent<LanguageOption>(); 
			langOption.SetLanguage(li);
			
			// add delegate for clicking
			UIEventListener.Get(go).onPress += (GameObject sender, bool state) => {
				if(state) SelectLanguage(langOption.langInfo.languageName);
			};			
		}
		
		languageOptionTable.repositionNow = true;
	}

	
	private void SelectLanguage(string lang) {
		// closing blocks further selections during the 0.4 s exit delay.
		if (closing) return;
		
		if (UIController.Instance != null) {
			UIController.Instance.UserSelectLanguage(lang);
		} else {
			LocalizationManager.Instance.SelectLanguageByName(lang);
		}
		
		StartCoroutine(DelayedExit());
	}
	
	private IEnumerator DelayedExit() {
		closing = true;
		float t = RealTime.time;
		// NGUI's RealTime is unscaled, so the delay still passes when the time scale is zero.
		while(RealTime.time - t < 0.4f) {
			yield return new WaitForEndOfFrame();
		}
		closing = false;
		SetPanelVisible(false);
	}
	
	public void SetPanelVisible(bool s) {
		isVisible = s;
		NGUITools.SetActive(panelContentsGO, isVisible);
		// Broadcasting OnLocalize on show refreshes each option's highlight for the current
		// language.
		if(isVisible) BroadcastMessage("OnLocalize");
	}
	
	public bool GetPanelVisible() { return isVisible; }
}
