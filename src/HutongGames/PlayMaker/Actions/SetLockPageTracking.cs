/*
 * Looks up a ColAR page by its code and sets its lockPageTracking flag, logging when the manager
 * or the page is missing; it finishes in every case.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory (ActionCategory.RenderTexture)]
[Tooltip("Locks Page Tracking for a given page")]
public class SetLockPageTracking : FsmStateAction {

	[RequiredField]
	public string pageCode;
	[RequiredField]
	public FsmBool lockTracking;
	public override void Reset ()
	{
	}

	public override void OnEnter ()
	{
		if (ColARManager.Instance == null)
		{
			Logger.Log(this, "Cannot lock page. No colARManager instance");
			Finish();
			return;
		}
		var targetPage = ColARManager.Instance.FindPageByCode(pageCode);
		if (targetPage == null)
		{
			Logger.Log(this, "No page for: " + pageCode);
		}
		else
		{
			targetPage.lockPageTracking = lockTracking.Value;
		}
		Finish ();
	}
}
}
