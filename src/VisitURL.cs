using System.Xml.Serialization;

/// <summary>
/// This class attempts to provide direct URL navigation without using the browser.
/// It attempts to get the native OS to launch to a specific spot in a given app, but in cases where
/// this doesn't occur, it moves on to launching the app generically, using the URL for when that fails, then
/// using the default constant ID for full failures.
/// </summary>

using UnityEngine;

public class VisitURL : MonoBehaviour
{
    public string launchType;

    public VisitURL()
    {
    }

    /// <summary>
    /// NGUI calls this with true on press and false on release, so the link opens on press-down
    /// rather than on click.
    /// </summary>
    public void OnPress(bool isDown)
    {
        if (isDown)
        {
            UIController.Instance.VisitAppURL(launchType);
        }
    }
}
