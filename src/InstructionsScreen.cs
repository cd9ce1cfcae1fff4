/*
 * Runs a swipeable instructions pager. Page objects under the grid are collected and sorted by
 * name, one cursor dot is created per page, and the center-on-child component tracks which page is
 * in view. Button clicks and finished drags both update selectedIndex, then recolor the dots and
 * dim the prev/next buttons at either end.
 */
using UnityEngine;

public class InstructionsScreen : UIScreen {
	
    #region Field Declarations
    public UIGrid pageGrid;
	public UICenterOnChild uiCenterOnChild;
	public GameObject nextButtonGO, prevButtonGO;
	
	public GameObject cursorParentGO, cursorPrefabGO;
	private GameObject[] cursorPoints;
	public Color brightDot, darkDot;
	
	private int selectedIndex;
	private int pageCount;
	
	private System.Collections.Generic.List<GameObject> pageGOs = new System.Collections.Generic.List<GameObject>();
	
	public UILabel visitLabel;
	
	public GameObject videoRecordButtonHelpGO;
	
	#endregion
	
	
	#region Unity Methods
    /// <summary>
    /// Use this for initialization.
    /// </summary>
	private void Start() {
		foreach(Transform t in pageGrid.transform) {
			pageGOs.Add(t.gameObject);
		}
		
		// Sorting by name fixes the page order regardless of child order in the hierarchy; these
		// indices drive both centering and the dots.
		pageGOs = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(pageGOs, o => o.name));
		
		pageCount = pageGOs.Count;
		
		cursorPoints = new GameObject[pageCount];
		
		
		float dotWidth = 120f;
		
		for(int i = 0; i < pageCount; i++) {
			cursorPoints[i] = NGUITools.AddChild(cursorParentGO, cursorPrefabGO);
			// Dots spread evenly across 120 units centered on zero; with 3 pages they sit at -60,
			// 0 and 60.
			cursorPoints[i].transform.localPosition = new Vector3(-dotWidth/2f + ((float)i)/((float)(pageCount-1))*dotWidth,0,0);
		}
		
		uiCenterOnChild.onFinished = OnCenterFinished;
		SetSelectedIndex(0);
	}
	#endregion
	
	#region button and other events
	public void OnCenterFinished() {
		selectedIndex = pageGOs.IndexOf(uiCenterOnChild.centeredObject);
		HandleNavSprites();
	}
	
	public void OnPreviousInstructionScreenClick() {
		SetSelectedIndex(pageGOs.IndexOf(uiCenterOnChild.centeredObject) - 1);
	}
	
	public void OnNextInstructionScreenClick() {
		SetSelectedIndex(pageGOs.IndexOf(uiCenterOnChild.centeredObject) + 1);
	}
	#endregion
	
	public void SetSelectedIndex(int s) {
		// Clamping lets the prev/next handlers pass -1 or pageCount without their own bounds
		// checks.
		selectedIndex = Mathf.Clamp(s, 0, pageCount-1);
		uiCenterOnChild.CenterOn(pageGOs[selectedIndex].transform);
		HandleNavSprites();
	}
	
	// Facilitate the URL highlighting
	private void OnLocalize() {
        visitLabel.text = Localization.Get("Instructions.Visit").Replace("[URL]", "[00aaff]" + AppSettings.Instance.AppURLForDisplay + "[-]");
	}
	
	private void HandleNavSprites() {
		for(int i = 0; i < pageCount; i++) {
			cursorPoints[i].GetComponentInChildren<UISprite>().color = 
				(selectedIndex == i) ? brightDot : darkDot;
		}
		
		prevButtonGO.GetComponentInChildren<UISprite>().alpha = (selectedIndex > 0) ? 1f : 0.25f;
		nextButtonGO.GetComponentInChildren<UISprite>().alpha = 
			(selectedIndex < pageCount - 1) ? 1f : 0.25f;
	}
	
}
