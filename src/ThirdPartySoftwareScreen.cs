/*
 * Turns on soft clipping for the scroll view panel when the screen starts.
 */
using UnityEngine;

public class ThirdPartySoftwareScreen : UIScreen
{
	public UIPanel scrollViewPanel;

    void Start()
	{
		scrollViewPanel.clipping = UIDrawCall.Clipping.SoftClip;
	}
}
