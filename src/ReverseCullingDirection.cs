using UnityEngine;
using Vuforia;

public class ReverseCullingDirection : MonoBehaviour, IVideoBackgroundEventHandler
{
    private static ReverseCullingDirection instance = null;

    public static ReverseCullingDirection Instance
    {
        get {
            if (instance == null)
            {
                instance = FindObjectOfType<ReverseCullingDirection>();
            }
            return instance;
        }
    }

    public bool ReverseCulling;
    Camera mCamera;
    Matrix4x4 origProjMatrix;

    void Start()
    {
        mCamera = GetComponent<Camera>();
        VuforiaARController.Instance.RegisterVideoBgEventHandler(this);
    }

    void OnPreRender()
    {
    }

    void OnPostRender()
    {
    }

    public void OnVideoBackgroundConfigChanged()
    {
        // cache orig projection matrix when video background configured
        origProjMatrix = mCamera.projectionMatrix;
    }

    public void SetReversedCulling(bool value)
    {
#if !UNITY_EDITOR
        if (value && ColARManager.Instance.CameraDirection == CameraDevice.CameraDirection.CAMERA_FRONT && origProjMatrix.m11 < 0)
#else
        if (value && origProjMatrix.m11 < 0)
#endif
        {
            if (!ReverseCulling)
            {
                var projMatrix = origProjMatrix;
                projMatrix.m11 = Mathf.Abs(projMatrix.m11);

                if (VuforiaARController.Instance.VideoBackGroundMirrored == VuforiaRenderer.VideoBackgroundReflection.DEFAULT || VuforiaARController.Instance.VideoBackGroundMirrored == VuforiaRenderer.VideoBackgroundReflection.ON)
                {
                    if (projMatrix.m00 > 0)
                        projMatrix.m00 = -Mathf.Abs(projMatrix.m00);
                }

                mCamera.projectionMatrix = projMatrix;
                ReverseCulling = true;
                GetComponentInChildren<BackgroundPlaneBehaviour>().OnVideoBackgroundConfigChanged();

            }
        }
        else
        {
            if (ReverseCulling)
            {
                mCamera.projectionMatrix = origProjMatrix;
                ReverseCulling = false;
                GetComponentInChildren<BackgroundPlaneBehaviour>().OnVideoBackgroundConfigChanged();
            }
        }
    }
}
