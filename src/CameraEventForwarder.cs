using UnityEngine;

/// <summary>
/// CAUTION: when adding as a new component to the camera GameObject, the OnPostRender method will *not* get called on the first frame and
/// a NRE will be thrown. This appears to be a Unity-related bug, as per: http://forum.unity3d.com/threads/oncamerapostrender-does-not-work-until-after-a-certain-frame.424830/
/// </summary>
public class CameraEventForwarder : MonoBehaviour {

    public delegate void CameraPostRenderHandler();

    public event CameraPostRenderHandler OnCameraPostRender;

	/// <summary>
	/// Unity calls OnPostRender only on components attached to a Camera's GameObject. This relays
	/// it to subscribers.
	/// </summary>
	private void OnPostRender()
    {
        if (OnCameraPostRender != null)
        {
            OnCameraPostRender();
        }
    }
}
