/*
 * Drives the print-color-play tutorial. Each button shows its own group in a shared popup widget,
 * tapping the widget steps to the next group, and the close object or a second press on the active
 * button hides everything. currentPCPGroup holds the group being shown, or -1 when hidden.
 * SetupHomeScreenPrintColorPlay attaches all handlers and must run first.
 */
using UnityEngine;

public class TutorialPopups : MonoBehaviour
{
	[System.Serializable]
	public class PCPButton
	{
		public GameObject buttonGO;
		public GameObject groupGO;
	}

	[Header("Print Color Play")]
	public PCPButton[] buttons;
	public UIWidget pcpWidget;
	int currentPCPGroup = 0;
	public GameObject pcpClosePanelGO;


	public void SetupHomeScreenPrintColorPlay()
	{
		// Group buttons
		for (int i = 0; i < buttons.Length; i++)
		{
			// Copied on each loop pass so every lambda keeps its own index instead of sharing the
			// loop variable.
			int groupIndex = i;
			UIEventListener.Get(buttons[groupIndex].buttonGO).onPress += (go, state) => {
				if (state)
				{
					ToggleTutorialPopup(groupIndex);
				}
			};
		}

		//	Advance between tutorial panels
		UIEventListener.Get(pcpWidget.gameObject).onClick += (go) => {
			NextTutorialGroup();
		};

		//	Close panel
		UIEventListener.Get(pcpClosePanelGO).onClick += (go) => {
			HideTutorialPopups();
		};

		// Starts fully transparent so the first hide fade is not visible.
		pcpWidget.alpha = 0.0f;
		HideTutorialPopups();
	}

	void ToggleTutorialPopup(int i)
	{
		if (i == currentPCPGroup)
		{
			HideTutorialPopups();
		}
		else
		{
			SetTutorialGroup(i);
		}
	}

	void SetTutorialGroup(int i)
	{
		currentPCPGroup = i;

		NGUITools.SetActive(pcpWidget.gameObject, true);
		TweenAlpha.Begin(pcpWidget.gameObject, 0.25f, 1.0f, 0.0f);
		// The widget's collider is on only while a group is showing, so only then can taps advance
		// it.
		pcpWidget.GetComponent<Collider>().enabled = true;

		for (int i2 = 0; i2 < buttons.Length; i2++)
		{
			bool activePCP = i2 == currentPCPGroup;
			NGUITools.SetActive(buttons[i2].groupGO, activePCP);
			TweenScale.Begin(buttons[i2].buttonGO, 0.25f, Vector3.one * (activePCP ? 1.1f : 1.0f));
		}
	}

	void NextTutorialGroup()
	{
		// Wraps around: with three buttons, group 2 goes to 0.
		SetTutorialGroup((currentPCPGroup + 1) % buttons.Length);
	}

	public void HideTutorialPopups()
	{
		TweenAlpha.Begin(pcpWidget.gameObject, 0.25f, 0.0f, 0.0f);
		pcpWidget.GetComponent<Collider>().enabled = false;

		for (int i2 = 0; i2 < buttons.Length; i2++)
		{
			NGUITools.SetActive(buttons[i2].groupGO, false);
			TweenScale.Begin(buttons[i2].buttonGO, 0.25f, Vector3.one);
		}

		// -1 matches no button, so the next press on any button shows its group.
		currentPCPGroup = -1;
	}
}
