using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// Swaps the AR camera for a supplied camera that is turned by the gyroscope or aimed at
/// TrackedObject, and keeps the values it overwrites so DisableGyroCamera can put them back.
/// </summary>
public class GyroCameraController : MonoBehaviour {


    //Cameras
    private Camera MainCamera;
    private Camera GyroCamera;
    private Material VideoBackgroundMaterial = null;
    private Shader OriginalVBMShader = null;
    public Shader FadeTextureShader;
    // Stored values
    private float originalCameraFOV;
    private string originalCameraTag;
    private Vector3 originalCameraPosition;
    private Quaternion originalCameraRotation;
    private Quaternion initialGyroRotation;
    private bool originalTrackingState;
    private bool originalLockPageTrackingState;
    private bool originalGyroEnabledState;

    private bool FadeBackground;

    public TrackingMode trackingMode { get; private set; }
    public enum TrackingMode {
        None,
        Gyro,
        Auto
    }
    public Transform TrackedObject { get; set; }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    void Start()
    {
        trackingMode = TrackingMode.None;
    }
    
    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update () {
        if (trackingMode == TrackingMode.Gyro)
        {
            // Attitude is measured from initialGyroRotation, which ResetTracking captures, so the
            // camera starts at originalCameraRotation when the device has not moved.
            Vector3 euler = (Quaternion.Inverse(initialGyroRotation) * Input.gyro.attitude).eulerAngles; //eulerAngles not reconcilable with Quaternions
            // Yaw uses world up expressed in the original camera's frame, so turning the device
            // spins the camera about world vertical instead of its own tilted up axis.
            Quaternion gyroRotation = Quaternion.AngleAxis(-euler.y, Quaternion.Inverse(originalCameraRotation) * Vector3.up) * Quaternion.AngleAxis(-euler.x, Vector3.right) * Quaternion.AngleAxis(euler.z, Vector3.forward);
            
            GyroCamera.transform.rotation = originalCameraRotation * gyroRotation;
        }
        else if (trackingMode == TrackingMode.Auto && TrackedObject != null) {
            GyroCamera.transform.LookAt(TrackedObject);
        }
    }

    /// <summary>
    /// Only acts in Gyro mode. It recentres the camera and makes the current device attitude the
    /// new zero.
    /// </summary>
    public void ResetTracking()
    {
        if (trackingMode == TrackingMode.Gyro)
        {
            //If you call this handler then the reciever will move the camera to face the camera
            //on the z-axis
            GyroCamera.transform.rotation = originalCameraRotation;
            //We should ideally reset the initial gyro rotation.
            initialGyroRotation = Input.gyro.attitude;
        }
    }

    public void ActivateGyroCamera(Camera c)
    {
        GyroCamera = c;
        // Saved so DisableGyroCamera can return the gyro to the state it was in before.
        originalGyroEnabledState = Input.gyro.enabled;
        Input.gyro.enabled = true;
        
        MainCamera = ColARManager.Instance.CurrentViewingCamera;

        //Store original camera settings
        originalCameraPosition = GyroCamera.transform.position;
        // The position, rotation and FOV saved here are the end pose of TransitionCamera. The
        // rotation is also restored on disable.
        originalCameraRotation = GyroCamera.transform.rotation;
        originalCameraFOV = GyroCamera.fieldOfView;
        originalCameraTag = GyroCamera.tag;

        //Sync the cameras
        GyroCamera.transform.position = MainCamera.transform.position;
        GyroCamera.transform.rotation = MainCamera.transform.rotation;
        GyroCamera.fieldOfView = MainCamera.fieldOfView;
        GyroCamera.tag = MainCamera.tag;
        // Copying depth puts the gyro camera in the main camera's render order.
        GyroCamera.depth = MainCamera.depth;

        //Store the video background material, and cache it's shader. We want it to fade away.
        if (MainCamera.GetComponentInChildren<Renderer>())
        {
            // sharedMaterial is changed for every renderer using it until DisableGyroCamera
            // restores the shader and colour.
            VideoBackgroundMaterial = MainCamera.GetComponentInChildren<Renderer>().sharedMaterial;
            OriginalVBMShader = VideoBackgroundMaterial.shader;
            VideoBackgroundMaterial.shader = FadeTextureShader;
            VideoBackgroundMaterial.color = new Color(1, 1, 1, 1);
            FadeBackground = true;
        }
        else
        {
            FadeBackground = false;
        }

        //Make sure the page is untracked
        originalLockPageTrackingState = ColARManager.Instance.ActivePage.lockPageTracking;
        // The previous value is kept so DisableGyroCamera can restore it.
        ColARManager.Instance.ActivePage.lockPageTracking = true;

        //Stop the tracker
        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        if (tracker != null)
        {
            // Remembered so DisableGyroCamera restarts the tracker only if it was running here.
            originalTrackingState = tracker.IsActive;
            if (tracker.IsActive)
            {
                tracker.Stop();
            }
        }

        //Transition the camera
        StartCoroutine(TransitionCamera(0.1f, 1.0f));
    }
    //Transition Coroutine. FadeTime is the time it takes to fade the image and TransitionTime controls how slowly the camera will move
    private IEnumerator TransitionCamera(float FadeTime, float TransitionTime) {

        //Fade the background
        if (FadeBackground)
        {
            // Real time ignores Time.timeScale. With FadeTime 0.1, after 0.05 s the alpha is 0.5.
            float startFade = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - startFade < FadeTime)
            {
                float percentage = (Time.realtimeSinceStartup - startFade) / FadeTime;
                VideoBackgroundMaterial.color = new Color(1, 1, 1, 1 - percentage);
                yield return new WaitForEndOfFrame();
            }
        }

        //Enable the gyro camera
        MainCamera.enabled = false;
        // The swap happens only after the fade, so the fade is seen through the main camera.
        GyroCamera.enabled = true;
        ColARManager.Instance.setCurrentCamera(GyroCamera);

        //Mix the cameras
        float startTransition = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTransition < TransitionTime)
        {
            float percentage = (Time.realtimeSinceStartup - startTransition) / TransitionTime;
            // Moves from the main camera's pose to the gyro camera's saved pose. The main camera
            // is disabled, but its transform is still read.
            GyroCamera.transform.position = Vector3.Slerp(MainCamera.transform.position, originalCameraPosition, percentage);
            GyroCamera.transform.rotation = Quaternion.Slerp(MainCamera.transform.rotation, originalCameraRotation, percentage);
            GyroCamera.fieldOfView = Mathf.Lerp(MainCamera.fieldOfView, originalCameraFOV, percentage);
            yield return new WaitForEndOfFrame();
        }

        // Auto is set only after the move, so the LookAt in Update does not fight the
        // interpolation. Without a TrackedObject the gyro turns the camera from this attitude.
        initialGyroRotation = Input.gyro.attitude;
        trackingMode = TrackedObject != null ? TrackingMode.Auto : TrackingMode.Gyro;
    }

    public void DisableGyroCamera()
    {
        // Cleared first so Update stops driving the camera while the state is restored.
        StopAllCoroutines();
        trackingMode = TrackingMode.None;

        //Return the camera to normal and return vuforia functionality
        Input.gyro.enabled = originalGyroEnabledState;

        //Restore the video background material's original shader.
        if (FadeBackground)
        {
            // Restored only when the background was faded on activation.
            VideoBackgroundMaterial.shader = OriginalVBMShader;
            VideoBackgroundMaterial.color = new Color(1, 1, 1, 1);
        }

        if (GyroCamera != null)
        {
            //Reset the gyroCamera
            GyroCamera.enabled = false;
            GyroCamera.transform.rotation = originalCameraRotation;
            GyroCamera.tag = originalCameraTag;
        }
        ColARManager.Instance.ActivePage.lockPageTracking = originalLockPageTrackingState;
        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        if (tracker != null && originalTrackingState )
        {
            tracker.Start();
        }
        
        if (MainCamera != null){
            MainCamera.enabled = true;
            ColARManager.Instance.setCurrentCamera(MainCamera);
        }
        GyroCamera = null;
    }

    /// <summary>
    /// Depth-first search. A parent's direct children are checked by name before descending.
    /// Returns the first match, or null when none is found.
    /// </summary>
    private Transform FindDeepChild(Transform aParent, string aName) {
        var result = aParent.Find(aName);
        if (result != null) return result;
        foreach (Transform child in aParent)
        {
            result = FindDeepChild(child, aName);
            if (result != null) return result;
        }
        return null;
    }


}
