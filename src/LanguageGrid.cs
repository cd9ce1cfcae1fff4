/*
 * Builds a grid of flag buttons, one per language in LocalizationManager, where pressing a button
 * passes its name to UIController as the chosen language. PopulateLanguageLists clears the grid,
 * adds each button with an optional outline, then waits frames before repositioning and fitting an
 * optional container to the grid. Show fades the buttons and toggles their colliders. OnLocalize
 * enlarges the current language's button, which works because buttons are named after their
 * languages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LanguageGrid : MonoBehaviour
{
	private UIGrid languageGrid;
	public UIAtlas atlas;
	public GameObject flagButtonPrefab;
	public bool center;
	public UIWidget widgetContainer;
	public GameObject outlinePrefabGO;
	public int buttonSize = 80;
	public int borderSize = 4;

	void Awake()
	{
		languageGrid = GetComponent<UIGrid>();
	}

	void Start()
	{
	}

	public void Show(bool show, bool immediate)
	{
		OnLocalize();
		float tweenTime=immediate?0:0.2f;
		foreach (Transform child in transform)
		{
			// Disabling the collider keeps hidden buttons from receiving presses; every child
			// needs a Collider and a UISprite.
			child.GetComponent<Collider>().enabled = show;
			if(show)
			{
				child.GetComponent<UISprite>().alpha = 1f;
				TweenAlpha.Begin(child.gameObject,tweenTime,1.0f,0);
			}
			
			else
				TweenAlpha.Begin(child.gameObject,tweenTime,0,0);
		}
		languageGrid.repositionNow=true;
	}

	void OnLocalize()
	{
		float targetScale;
		foreach(Transform child in transform)
		{
			// Matches because PopulateCo names each button after its language.
			bool isCurrentLang =child.name == Localization.language;
			targetScale= isCurrentLang? 1.0f : 0.85f;
			TweenScale.Begin(child.gameObject,0.1f,new Vector3(targetScale,targetScale,1f));
		}
		languageGrid.repositionNow=true;
	}

	public void PopulateLanguageLists()
	{
		StartCoroutine(PopulateCo());
	}

	IEnumerator PopulateCo()
	{
		Utility.DestroyAllChildren(languageGrid.transform);
		languageGrid.enabled = true;
		// Cells are 4 units larger than buttons to leave a gap, so the default 80 gives 84.
		languageGrid.cellHeight = buttonSize + 4;
		languageGrid.cellWidth = buttonSize + 4;
		foreach (var lang in LocalizationManager.Instance.languages.Values)
		{
			UISpriteData spriteData;
			spriteData = atlas.GetSprite(lang.spriteName);
			GameObject buttonGO;
			buttonGO = NGUITools.AddChild(languageGrid.gameObject,flagButtonPrefab);
			buttonGO.GetComponent<UISprite>().spriteName = spriteData.name;
			buttonGO.name = lang.languageName;
			buttonGO.GetComponent<UISprite>().SetDimensions(buttonSize,buttonSize);
			buttonGO.GetComponent<UISprite>().depth=10;
			buttonGO.GetComponent<UISprite>().ResizeCollider();
			if(outlinePrefabGO!=null)
			{
				GameObject go = NGUITools.AddChild(buttonGO.gameObject, outlinePrefabGO);
				var sprite = go.GetComponent<UISprite>();
				sprite.SetDimensions(buttonSize+borderSize,buttonSize+borderSize);
				// Depth 9 draws the outline beneath the flag, which has depth 10.
				sprite.depth=9;
			}
			UIEventListener.Get(buttonGO).onPress += ((go, state) => {
				// Selection fires on press down only, not on release.
				if (state)
					UIController.Instance.UserSelectLanguage(go.name);
			});
		}
		yield return new WaitForEndOfFrame();
		languageGrid.repositionNow=true;
		languageGrid.Reposition();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if(widgetContainer!=null)
		{
			// Example: maxPerLine 4 and 6 buttons give width 4×84=336 and ceil(6/4)=2 rows, so
			// height is 168.
			var wdg = languageGrid.maxPerLine<languageGrid.transform.childCount?languageGrid.maxPerLine:languageGrid.transform.childCount;
			var h = Mathf.CeilToInt(languageGrid.transform.childCount/(float)languageGrid.maxPerLine);
			widgetContainer.width = (int)(languageGrid.cellWidth*wdg);
			widgetContainer.height = (int)(languageGrid.cellHeight*h);
		}
	}
}
