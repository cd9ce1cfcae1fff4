using UnityEngine;
using Vuforia;

/// <summary>
/// Corrects the argument -0.0 value in the default Vuforia projection matrix to 0.0
/// </summary>
public class FixProjectionMatrix : MonoBehaviour,IVideoBackgroundEventHandler
{
    private Camera[] mCameras;

    // Use this for initialization
    void Start()
    {
        if (VuforiaBehaviour.Instance != null)
        {
            // Cameras are collected once here. Cameras created later are not adjusted.
            mCameras = VuforiaBehaviour.Instance.GetComponentsInChildren<Camera>();
        }
        VuforiaARController.Instance.RegisterVideoBgEventHandler(this);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Received IVideoBackgroundEventHandler callback that background config has changed
    /// </summary>
    public void OnVideoBackgroundConfigChanged()
    {
        foreach (Camera cam in mCameras)
        {
            Matrix4x4 projectionMatrix = cam.projectionMatrix;

            for (int i = 0; i < 16; ++i)
            {
                // Any entry with magnitude below 1e-6, including -0.0, becomes exactly 0. For
                // example, -0.0000004 becomes 0.
                if (System.Math.Abs(projectionMatrix[i]) < 0.000001)
                {
                    projectionMatrix[i] = 0;
                }
            }
            // Assigning the matrix keeps the camera on this custom projection until it is reset.
            cam.projectionMatrix = projectionMatrix;

        }
    }
}
