/*
 * Makes sure camera permission is granted before the app goes on, and shows a "camera access
 * required" prompt while it is denied. DoCameraCheck either finds the permission already granted
 * or asks for it through a native helper. That helper reports back by calling
 * CameraPermissionCallback on this GameObject. The coroutine polls until that reply arrives, and
 * once access is granted the callback starts Vuforia. The settings button shows a parental gate
 * before it opens settings, but the button is only kept when SettingsAccessAvailable is true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraAccessChecker : MonoBehaviour
{
	public GameObject cameraAccessRequiredGO;
	public GameObject settingsButtonGO;

	public ParentalGatePanel parentalGatePanel;

	public UILocalize instructionsLabelLocalization;

	enum CameraPermission
	{
		Unknown = -1,
		Denied = 0,
		Granted = 1
	}

	CameraPermission cameraAccessGranted = CameraPermission.Unknown;

	bool cameraCheckDone = false;

	public bool CameraAccessGranted
	{
		get
		{
			// Unknown counts as granted once the check is done; only an explicit Denied reply
			// blocks access.
			return cameraCheckDone && cameraAccessGranted != CameraPermission.Denied;
		}
	}

	static void ShowSettingsScreen()
	{
	}

	static bool SettingsAccessAvailable()
	{
		return false;
	}

	void Awake()
	{
		ShowCameraPrompt(false);
	}

	void Start()
	{
		// SettingsAccessAvailable returns false, so the settings button is destroyed and the gate
		// handler is never attached.
		if (SettingsAccessAvailable())
		{
			UIEventListener.Get(settingsButtonGO).onPress += delegate (GameObject go, bool state)
			{
				if (state == true)
				{
					parentalGatePanel.ShowParentalGate(ParentalGatePanel.GatedAccessType.ExternalSite, delegate (bool success)
					{
						if (success)
						{
							Logger.Log(this, "Opening Settings");
							CameraAccessChecker.ShowSettingsScreen();
						}
						else
						{
							Logger.Log(this, "Parental Gate NOT passed for Settings");
						}
					});
				}
			};
		}
		else
		{
			Destroy(settingsButtonGO);
		}
	}

	void ShowCameraPrompt(bool show)
	{
		if (show)
		{
			instructionsLabelLocalization.key = "Settings.CameraInstructionsAndroid";
			// Disabling and re-enabling the component makes it run its enable handling again with
			// the new key.
			instructionsLabelLocalization.enabled = false; instructionsLabelLocalization.enabled = true;
		}
		NGUITools.SetActive(cameraAccessRequiredGO, show);
	}

	public IEnumerator DoCameraCheck()
	{
		// Reset first so the wait loop below holds until this run's result arrives.
		cameraCheckDone = false;
		// Already granted? 
		if (QuiverHelperFunctions.CheckCameraPermission())
		{
			cameraCheckDone = true;
			cameraAccessGranted = CameraPermission.Granted;
		}
		else
		{
			//Show prompt
			QuiverHelperFunctions.RequestCameraPermissionWithCallback(gameObject, "CameraPermissionCallback");
		}
	
		// When permission was not already granted, only CameraPermissionCallback can end this
		// loop; it is checked every 0.1 seconds.
		while(cameraCheckDone == false)
		{
			yield return new WaitForSeconds(0.1f);
		}

		Logger.Log(this, "Camera check complete. Access=" + cameraAccessGranted);

		ShowCameraPrompt(cameraAccessGranted == CameraPermission.Denied);
	}

	public void CameraPermissionCallback(string value)
	{
		// bool.Parse accepts only "true" or "false", ignoring case and surrounding spaces; any
		// other string throws before cameraCheckDone is set.
		cameraAccessGranted = (bool.Parse(value)) ? CameraPermission.Granted : CameraPermission.Denied;
		cameraCheckDone = true;

		if (CameraAccessGranted == true)
		{
			Vuforia.VuforiaRuntime.Instance.InitVuforia ();
		}
	}
}
