/*
 * Binds a multi-sided page to its scene data. Register stores the page, registers it with the
 * manager when one exists, then copies TargetSize and the six side targets from the page's info.
 * Start and Update are empty.
 */
using System.Collections.Generic;
using UnityEngine;


public class ColARMultiPageStudioManager : ColARMultiPage
{
	#region MonoBehaviour
	void Start(){}

	void Update(){}
	#endregion


	#region Public Methods
	public void Register (Page p) {
		this.page = p;
		if (ColARManager.Instance != null) {
			ColARManager.Instance.RegisterPage(this);
		}
		
		ColARMultiPageInfo cmpi = p.pageInfo as ColARMultiPageInfo;
		
		TargetSize				   = cmpi.TargetSize;
		
		// A new dictionary is built on each call, so a repeated Register replaces the map instead
		// of hitting duplicate keys in Add; sides left unset in the info map to null.
		Targets                    = new Dictionary<ColARMultiPage.enumSides, QuiverMultiPageTarget>();
		Targets.Add(ColARMultiPage.enumSides.Top, cmpi.TopSide);
		Targets.Add(ColARMultiPage.enumSides.Bottom, cmpi.BottomSide);
		Targets.Add(ColARMultiPage.enumSides.Left, cmpi.LeftSide);
		Targets.Add(ColARMultiPage.enumSides.Right, cmpi.RightSide);
		Targets.Add(ColARMultiPage.enumSides.Front, cmpi.FrontSide);
		Targets.Add(ColARMultiPage.enumSides.Back, cmpi.BackSide);
	}
	#endregion
}
