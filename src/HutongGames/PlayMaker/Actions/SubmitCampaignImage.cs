/*
 * Submits a texture with a user name and description through the Campaign component on the owner,
 * then reports the outcome through events sent from a callback. OnEnter does not call Finish after
 * starting a submission, so the state stays on this action while the callback is pending.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory (ActionCategory.RenderTexture)]
public class SubmitCampaignImage : FsmStateAction {

	[RequiredField]
	public FsmTexture texture;
	[RequiredField]
	public FsmString endUserName;
	[RequiredField]
	public FsmString endUserDescription;
	public FsmEvent submissionSuccessEvent;
	public FsmEvent submissionFailureEvent;

	private Campaign campaign;
	
	public override void Reset ()
	{
		
	}

	public override void OnEnter ()
	{
		campaign = Owner.GetComponent<Campaign>();
		if (campaign == null)
		{
			Logger.Log(this, "No campaign attached to this GameObject");
			Finish();
			return;
		}
		if (!campaign.IsCampaignActive())
		{
			Logger.Log(this, "Campaign is not active. Cannot submit image");
			Finish();
			return;
		}
		// The texture is cast to Texture2D, and SubmissionCallback is handed over to receive each
		// reported step.
		campaign.DoSubmission(endUserName.Value, endUserDescription.Value, texture.Value as Texture2D, SubmissionCallback);
    }

    void SubmissionCallback(Campaign.SubmissionStep step)
    {
        // Only CompleteSubmissionComplete counts as success; any other step value sends the
        // failure event.
        if (step == Campaign.SubmissionStep.CompleteSubmissionComplete)
        {
            if (submissionSuccessEvent != null)
                Fsm.Event(submissionSuccessEvent);
        }
        else
        {
            if (submissionFailureEvent != null)
                Fsm.Event(submissionFailureEvent);
        }
    }

}
}
