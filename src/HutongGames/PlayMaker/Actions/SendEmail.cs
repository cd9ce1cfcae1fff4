/*
 * Hands an email with a subject, body and attachment path to QuiverHelperFunctions.SendEmail, then
 * sends successEvent and finishes. The recipient passed on is the support address from
 * AppSettings.
 */
using System.IO;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.File)]
[Tooltip("Send an Email")]
public class SendEmail : FsmStateAction
{
    [RequiredField] public FsmString emailAddress;
    public FsmString subject;
    public FsmString body;

    public FsmString attachmentPath;
    public FsmString attachmentFilename;
    public FsmString mimeType;

    public FsmEvent successEvent;
    public FsmEvent failureEvent;
    
    
    public override void Reset()
    {
        emailAddress = null;
        subject = null;
        body = null;
        attachmentPath= null;
        attachmentFilename= null;
        mimeType= null;
        successEvent = null;
        failureEvent= null;
       
    }

    public override void OnEnter()
    {
      
        //first check if we can email
        if (!CheckIfEmailPossible())
        {
            if (failureEvent != null) Fsm.Event(failureEvent);
        }
        else
        {
            sendEmail(emailAddress.Value, subject.Value, body.Value, attachmentPath.Value, attachmentFilename.Value, mimeType.Value);
            // successEvent is sent right after the hand-off, without any result from the helper.
            Fsm.Event(successEvent);
        }
        Finish();
    }

    private bool CheckIfEmailPossible()
    {
        var answer = true;
   
        return answer;
    }

    public void sendEmail(string emailAddress, string subject, string body, string attachmentPath, string attachmentFilename, string mimeType)
    {

        QuiverHelperFunctions.SendEmail(AppSettings.Instance.supportEmailAddress, subject, body, attachmentPath);
        
     
        
    }

}
}
