/*
 * Defers Vuforia start-up. Awake disables the VuforiaBehaviour and Start sets a flag. The next
 * Update initialises the runtime, re-enables the behaviour, raises onVuforiaInitCalled and clears
 * the flag.
 */
using UnityEngine;
using Vuforia;

public class VuforiaInitialization : MonoBehaviour
{
    /// <summary>
    /// This flag is static and shared by all instances, so whichever instance updates first after
    /// any Start performs the init.
    /// </summary>
    private static bool doVuforiaInit = false;

    public delegate void OnVuforiaInitCalled();
    public event OnVuforiaInitCalled onVuforiaInitCalled;

    void Awake()
    {
        if (VuforiaBehaviour.Instance != null)
        {
            VuforiaBehaviour.Instance.enabled = false;
        }
    }

    void Start()
    {
        VuforiaInitialization.doVuforiaInit = true;
    }

    void Update()
    {
        if (doVuforiaInit)
        {
            VuforiaRuntime.Instance.InitVuforia();

            if (VuforiaBehaviour.Instance)
            {
                VuforiaBehaviour.Instance.enabled = true;
            }

            if (onVuforiaInitCalled != null)
            {
                onVuforiaInitCalled();
            }

            VuforiaInitialization.doVuforiaInit = false;
        }
    }
}
