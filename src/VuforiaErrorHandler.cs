/*
 * Shows an error panel when Vuforia reports a failed initialization. Awake hides the panel and
 * both buttons, wires up the button clicks and registers OnVuforiaInitializationError with
 * VuforiaRuntime, and OnDestroy unregisters it. On a failure, SetErrorCode writes a message for
 * the error code and appends contact text that depends on whether email is possible. It then sizes
 * the label by the number of visible buttons before the panel is shown.
 */
using System.Xml.Serialization;
using UnityEngine;
using Vuforia;

/// <summary>
/// This class checks for Vuforia initialization errors and displays a user-friendly error message
/// </summary>
public class VuforiaErrorHandler : MonoBehaviour
{
    public GameObject ErrorPanel;
    public UILabel ErrorLabel;
    public GameObject CameraAccessButton;
    public GameObject ContactSupportButton;

    /// <summary>
    /// Label heights that SetErrorCode picks for zero, one or two counted buttons; each extra
    /// button leaves less body height.
    /// </summary>
    public int bodyHeightNoButtons = 304;
    public int bodyHeightOneButton = 234;
    public int bodyHeightTwoButtons = 165;

    /// <summary>
    /// Y positions for the camera-access button: button2YPos when two buttons are counted,
    /// button1YPos otherwise.
    /// </summary>
    public int button1YPos = -156;
    public int button2YPos = -88;

    static void ShowSettingsScreen()
    {
    }

    static bool SettingsAccessAvailable()
    {
        return false;    }

    void Awake()
    {
        ErrorPanel.SetActive(false);
        CameraAccessButton.SetActive(false);
        ContactSupportButton.SetActive(false);

        UIEventListener.Get(CameraAccessButton).onClick += delegate (GameObject go)
        {
            ShowSettingsScreen();
        };

        UIEventListener.Get(ContactSupportButton).onClick += delegate(GameObject go)
        {
            SupportEmailGenerator.SendSupportEmail();
        };

        // Paired with the unregister in OnDestroy, so a destroyed handler does not stay registered
        // with the runtime.
        VuforiaRuntime.Instance.RegisterVuforiaInitErrorCallback(OnVuforiaInitializationError);
        // Resets the panel to its parent's origin.
        transform.localPosition = Vector3.zero;
    }

    private void OnDestroy()
    {
        VuforiaRuntime.Instance.UnregisterVuforiaInitErrorCallback(OnVuforiaInitializationError);
    }

    public void OnVuforiaInitializationError(VuforiaUnity.InitError initError)
    {
        Logger.LogError(this, "Vuforia initialization Error: " + initError + " Did Fail: " + !VuforiaRuntime.Instance.HasInitialized);
        // The panel is shown only for a non-success code while the runtime has not initialized; a
        // success code, or an error after initialization, is only logged.
        if (initError != VuforiaUnity.InitError.INIT_SUCCESS &&
            VuforiaRuntime.Instance.HasInitialized == false)
        {
            SetErrorCode(initError);
            ErrorPanel.SetActive(true);
        }
    }

    private void SetErrorCode(VuforiaUnity.InitError errorCode)
    {
        Logger.LogError(this, "Vuforia initialization failed: " + errorCode);
        CameraAccessButton.SetActive(false);
        // Only the support button increments this, so it ends at 0 or 1; the camera-access button
        // stays hidden on every path through this method.
        var buttonCount = 0;
        switch (errorCode)
        {
            case (VuforiaUnity.InitError.INIT_EXTERNAL_DEVICE_NOT_DETECTED):
                ErrorLabel.text = "There was an error starting " + AppSettings.Instance.ApplicationName + " because this device is not docked with required external hardware.";
                break;

            case (VuforiaUnity.InitError.INIT_LICENSE_ERROR_PRODUCT_TYPE_MISMATCH):
                ErrorLabel.text = "There was an error starting " + AppSettings.Instance.ApplicationName + ".";
                break;
            case (VuforiaUnity.InitError.INIT_LICENSE_ERROR_CANCELED_KEY):
                ErrorLabel.text = "There was an error starting " + AppSettings.Instance.ApplicationName + ".";
                break;
            case (VuforiaUnity.InitError.INIT_LICENSE_ERROR_NO_NETWORK_TRANSIENT):

                ErrorLabel.text = "There was an error starting " + AppSettings.Instance.ApplicationName + " as the app was unable to contact our servers. Please try again later.";

                break;
            case (VuforiaUnity.InitError.INIT_LICENSE_ERROR_NO_NETWORK_PERMANENT):

                ErrorLabel.text = "There was an error starting " + AppSettings.Instance.ApplicationName + " as the app was unable to contact our servers. Please make sure you are connected to the internet and try again.";

                break;
            case (VuforiaUnity.InitError.INIT_LICENSE_ERROR_INVALID_KEY):
                ErrorLabel.text = "There was an error starting " + AppSettings.Instance.ApplicationName + ".";
                break;
            case (VuforiaUnity.InitError.INIT_LICENSE_ERROR_MISSING_KEY):
                ErrorLabel.text = "There was an error starting " + AppSettings.Instance.ApplicationName + ".";
                break;
            // This code sets no text, so the label keeps its earlier text before the contact line
            // is appended; codes not listed here behave the same way.
            case (VuforiaUnity.InitError.INIT_NO_CAMERA_ACCESS):
                break;
            case (VuforiaUnity.InitError.INIT_DEVICE_NOT_SUPPORTED):
                ErrorLabel.text = "There was an error starting " + AppSettings.Instance.ApplicationName + " because this device is not supported.";
                break;
            case (VuforiaUnity.InitError.INIT_ERROR):
                ErrorLabel.text = "There was an error starting " + AppSettings.Instance.ApplicationName + ".";
                break;

        }

        // If email is possible, the support button is shown and counted; otherwise a written
        // address is appended and the button stays hidden.
        if (SupportEmailGenerator.CheckIfEmailPossible() == true)
        {
            ErrorLabel.text += "\n\nFor more help or information, please contact us using the button below.";
            ContactSupportButton.SetActive(true);
            buttonCount++;
        }
        else
        {
            ErrorLabel.text += "\n\nFor more help or information, please contact us on\nsupport@company.example";
            ContactSupportButton.SetActive(false);
        }

        // With the defaults and a count of 0 or 1, the button goes to y -156.
        if (buttonCount == 2)
        {
            CameraAccessButton.transform.localPosition = new Vector3(0f, button2YPos, 0f);
        }
        else
        {
            CameraAccessButton.transform.localPosition = new Vector3(0f, button1YPos, 0f);
        }

        // Top pivot anchors the height change at the top edge; for example, a count of 1 sets the
        // height to 234. The pivot is then set back to Center.
        ErrorLabel.pivot = UIWidget.Pivot.Top;
        if (buttonCount == 0)
        {
            ErrorLabel.height = bodyHeightNoButtons;
        }
        else if (buttonCount == 1)
        {
            ErrorLabel.height = bodyHeightOneButton;
        }
        else if (buttonCount == 2)
        {
            ErrorLabel.height = bodyHeightTwoButtons;
        }
        ErrorLabel.pivot = UIWidget.Pivot.Center;
    }
}
