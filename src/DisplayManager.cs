using UnityEngine;

/// <summary>
/// Switches the display between the phone held in the hand and the phone in a Cardboard viewer.
/// The viewer holds the phone in landscape, so the play screen turns to landscape while Cardboard
/// is chosen; the other screens stay portrait (UIController keeps this on screen changes).
/// </summary>
public static class DisplayManager
{
	public static void SetDisplayHandheld()
	{
		Logger.Log(nameof(DisplayManager), "Display set to handheld");
		Screen.orientation = ScreenOrientation.Portrait;
	}

	public static void SetDisplayCardboard()
	{
		Logger.Log(nameof(DisplayManager), "Display set to Cardboard");
		if (UIController.Instance != null && UIController.Instance.GetCurrentScreen() == UIController.UIScreenID.Play)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}
	}
}
