/*
 * Shows an error panel built from localization keys. ShowErrorMessage picks the title and message
 * keys for a cause, and OnLocalize turns them into label text; NGUI calls OnLocalize again when
 * the language changes. The OK button hides the panel, and the contact button sends a support
 * email after a parental gate.
 */
using UnityEngine;
using System;

public class ErrorPanel : MonoBehaviour
{
  public UILabel titleLabel;
  public UILabel messageLabel;
  public GameObject okButtonGO;
  public UILabel emailSupportLabel;
  public GameObject contactSupportButtonGO;

  // Variables to display the message for the current error
  private bool ShowEmailButton = true;
  string TitleText = "Error.Error";
  /// <summary>
  /// The error code and keys are kept so OnLocalize can rebuild the text in a new language.
  /// </summary>
  string ErrorCode = string.Empty;
  string ErrorMessage = string.Empty;

  public enum ErrorCauses
  {
    NoInternetConnection,
    FailureToDownloadCatalog,
    FailureToDownloadResource
  }

  private bool uiDirty;

  private void Start()
  {
    transform.localPosition = Vector3.zero;

    UIEventListener.Get(okButtonGO).onClick += OnButtonClicked;

    NGUITools.SetActive(gameObject, false);

    UIEventListener.Get(contactSupportButtonGO).onClick += ContactSupport;

  }

  /// <summary>
  /// Does nothing until an error has been set. When email is not possible, the contact button is
  /// hidden, the label shows the support address, and the code is appended: message, blank line,
  /// code label plus 42. Otherwise the contact button is shown with the contact text.
  /// </summary>
  private void OnLocalize()
  {
    if (!string.IsNullOrEmpty(ErrorMessage))
    {
      NGUITools.SetActive(contactSupportButtonGO, ShowEmailButton);
      
      titleLabel.text = Localization.Get(TitleText);

      string msg = Localization.Get(ErrorMessage) + "\n\n";
      if(ShowEmailButton == false)
      {
        emailSupportLabel.text = "\n\n" + Localization.Get("Error.ContactEmail").Replace("[EMAIL]", AppSettings.Instance.supportEmailAddress);

        if (ErrorCode != string.Empty)
        {
          msg += Localization.Get("Error.ErrorCode") + ErrorCode + "\n\n";
        }
      }
      else
      {
        emailSupportLabel.text = Localization.Get("Error.Contact");
      }

      messageLabel.text = msg;
    }
      
  }

  void OnButtonClicked(GameObject sender)
  {
    NGUITools.SetActive(gameObject, false);
  }

  /// <summary>
  /// Ignored while the panel is already visible, so the first error stays until OK is pressed.
  /// </summary>
  public void ShowErrorMessage(ErrorCauses cause, string errorcode)
  {
    // Abort if already active
    if (NGUITools.GetActive(gameObject))
      return;

    ErrorCode = errorcode;

    switch (cause)
    {
      case ErrorCauses.NoInternetConnection:
        TitleText = "Error.Info";
        ErrorMessage = "Error.NoInternetConnection";
        ShowEmailButton = SupportEmailGenerator.CheckIfEmailPossible();
        break;
      case ErrorCauses.FailureToDownloadCatalog:
        TitleText = "Error.Error";
        ErrorMessage = "Error.CatalogRetrieveError";
        ShowEmailButton = SupportEmailGenerator.CheckIfEmailPossible();
        break;
      case ErrorCauses.FailureToDownloadResource:
        TitleText = "Error.Error";
        ErrorMessage = "Error.DownloadPagePackError";
        ShowEmailButton = SupportEmailGenerator.CheckIfEmailPossible();
        break;
    }

    OnLocalize();
    NGUITools.SetActive(gameObject, true);
  }

  void ContactSupport(GameObject sender)
  {
    Logger.Log(this, "Support button pressed. Error Code: " + ErrorCode + ". Error Message: " + ErrorMessage);

    
    // The email is sent only if the parental gate succeeds, and it carries only ErrorCode.
    UIController.Instance.ShowParentalGate(
    ParentalGatePanel.GatedAccessType.SupportEmail, (bool success) =>
    {
      if (success)
      {
        SupportEmailGenerator.SendSupportEmail(ErrorCode);
      }
    }
    );
  }
}
