/*
 * Starts or stops Vuforia extended tracking on a ColAR page found by its code. The page's exact
 * runtime type chooses the path: a ColARPage uses its trackable behaviour when that is an
 * ImageTargetBehaviour, and a ColARMultiPage uses its multi target. Any other page type changes
 * nothing.
 */
using UnityEngine;
using Vuforia;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory (ActionCategory.RenderTexture)]
[Tooltip("Sets whether Vuforia Extended Tracking is enabled for this page")]
public class SetVuforiaExtendedTracking : FsmStateAction
{

	[RequiredField]
	public FsmString pageCode;
	[RequiredField]
	public FsmBool enableExtendedTracking;
    public override void OnEnter ()
	{
		if (ColARManager.Instance == null)
		{
			Logger.Log(this, "Cannot modify Vuforia Extended Tracking. No colARManager instance");
			Finish();
			return;
		}

		ColARTarget targetPage = ColARManager.Instance.FindPageByCode(pageCode.Value);
		if (targetPage == null)
		{
			Logger.Log(this, "Cannot modify Vuforia Extended Tracking. No page for: " + pageCode);
		}
		else
		{
			if (enableExtendedTracking.Value)
			{
				// Compares with GetType equality rather than is, so a subclass of ColARPage or
				// ColARMultiPage matches neither branch.
				if (targetPage.GetType() == typeof(ColARPage))
				{
					// A behaviour that is not an ImageTargetBehaviour gives null here and is
					// skipped without a message.
					var ib = (targetPage as ColARPage).PageTrackableBehaviour as ImageTargetBehaviour;
					if (ib != null)
					{
						ib.ImageTarget.StartExtendedTracking();
					}
				}
				else if (targetPage.GetType() == typeof(ColARMultiPage))
				{
					(targetPage as ColARMultiPage).MultiTrackableBehaviour.MultiTarget.StartExtendedTracking();
				}
				// This message is logged even when neither type matched and nothing changed.
				Logger.Log(this,"Extended Tracking Enabled by Playmaker for page: "  + pageCode);
			}
			else
			{
				if (targetPage.GetType() == typeof(ColARPage))
				{
					var ib = (targetPage as ColARPage).PageTrackableBehaviour as ImageTargetBehaviour;
					if (ib != null)
					{
						ib.ImageTarget.StopExtendedTracking();
					}
				}
				else if (targetPage.GetType() == typeof(ColARMultiPage))
				{
					(targetPage as ColARMultiPage).MultiTrackableBehaviour.MultiTarget.StopExtendedTracking();
				}
                Logger.Log(this,"Extended Tracking Disabled by Playmaker for page: "  + pageCode);
			}
		}

        Finish ();
	}
}
}
