/*
 * Shows one language choice with its flag and local name. On each localize broadcast it highlights
 * itself in black at 1.25x scale if it matches the active language, otherwise it shows grey at
 * normal scale.
 */
using UnityEngine;

public class LanguageOption : MonoBehaviour {
	public GameObject spriteHolder;
	public UISprite flagSprite;
	public UILabel languageLabel;
	
	public LocalizationManager.LanguageInfo langInfo;
	
	public void SetLanguage(LocalizationManager.LanguageInfo li) {
		langInfo = li;
		flagSprite.spriteName = langInfo.spriteName;
		languageLabel.text = langInfo.localName;
		
		OnLocalize();
	}
	
	private void OnLocalize() {
		bool currentLang = Localization.language == langInfo.languageName;
		
		languageLabel.color = currentLang ? Color.black : Color.grey;
		
		float targetScale = currentLang ? 1.25f : 1.0f;
		
		TweenScale.Begin(spriteHolder, 0.1f, Vector3.one * targetScale);
	}
}
