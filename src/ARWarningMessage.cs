using UnityEngine;

/// <summary>
/// The warning shown on entering the play screen (mind your surroundings while using AR); the OK
/// button puts it away.
/// </summary>
public class ARWarningMessage : MonoBehaviour
{
	public GameObject panelGO;
	public GameObject okButtonGO;

	void Awake()
	{
		UIEventListener.Get(okButtonGO).onClick += delegate(GameObject sender) {
			NGUITools.SetActive(panelGO, false);
		};
		NGUITools.SetActive(panelGO, false);
	}

	public void ShowPanel()
	{
		Logger.Log(this, "Showing AR warning");
		NGUITools.SetActive(panelGO, true);
	}
}
