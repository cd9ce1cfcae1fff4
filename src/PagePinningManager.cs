using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helper class for pinning a scene. Pins a the pinnableContent to the screen
/// </summary>
public class PagePinningManager : MonoBehaviour {

    //==========[ Properties defined in editor ]===========//
    
    // What game object to pin while hiding the detected scene (if not defined, all detected scene content will be displayed to the screen)
    public GameObject PinnableContent;

    //What game object to pin as the shadow/reflection/skybox.
    //If "AlignSceneLightingWithSceneOrigin" is checked and a SceneOrigin is specified, the
    //this object will align to the scene origin. Otherwise the shadows will be aligned to the
    //pinned model.
    public GameObject PinnableSceneLighting;

    //Specifies wether the shadow should align to the pinned content or the scene origin.
    //If this value is true, then the shadow game object will use the SceneOriginTransform to align itself
    //Otherwise, the shadow will align to the pin content. These settings will only
    //affect pinned objects.
    public bool AlignSceneLightingWithSceneOrigin;

    //Pinning assumes that the pinned content will be pinned wrt a SceneOrigin (the point the page is at unpinned)
    // If this is true, then the pinned content will not be placed as a child of
    // of the SceneOriginTransform. Otherwise the content will be placed into the
    // Hierarchy preserving its local transform. 
    // Object scale the same as the SceneOriginScale (recommended) will also always have a predictable scale.
    // 
    //Additionally, it is suggested that this function not be used when the SceneRoot is a target that can
    //fail to get tracking information properly, as it will cause the model to have an unfortunate rotation
    public bool UseSceneOriginOrientation;
    //============================//

    public bool UnlockYAxis;

    public GameObject uiPrefabGO;

    //Some backup values if no pinning was specified alongside a model, or to break a model
    //free from its scene position
    public Vector3 UntrackedPinLocation = new Vector3(0,0,5);
	public Vector3 UntrackedPinRotation = Vector3.zero;
	public Vector3 UntrackedPinScale = Vector3.one;
    /// <summary>
    /// The vertical FOV that UntrackedPinLocation was authored against. It is used to rescale the
    /// pin distance for the current AR camera.
    /// </summary>
    public float CameraFOVWhenSetup = 31.71873f;
    
	public Vector3 cameraMirroredScaleTransform_iOS = Vector3.one;
	public Vector3 cameraMirroredScaleTransform_Android = new Vector3(-1, 1, 1);
	public Vector3 cameraMirroredScaleTransform
	{
		get
		{
			// Returns the iOS value on iOS and the Android value on every other platform.
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return cameraMirroredScaleTransform_iOS;
			}
			return cameraMirroredScaleTransform_Android;
		}
	}
    
    public float FreePinDistanceFromCamera = 5f;
    
    //This local variable will store the parent transform for the pinnedContent.
    //It is important to maintain the relationship between the transform and the
    //actively tracked scene until it is time to pin the content
    public Transform PinnableContentParent { get; private set; }
    //The original position of the pinnableContent
    private StoredTransform OriginalContentTransform;
    
    //Stores the original parent of the pinnablesceneLighting object
    private Transform PinnableSceneLightingParent;
    //Stores the original transform of the pinnablesceneLighting object
    private StoredTransform OriginalSceneLightingTransform;
    //Stores the original transform of the pinnableSceneLighting with respect to the
    //pinnable object
    private StoredTransform SceneLightingToPinnedObjectTransform;

    public bool SetGravityWhenPinned;
	public Vector3 GravityVectorWhenPinned = Vector3.down * 9.8f;

    public List<Material> MaterialsToTexture = new List<Material>();

    //Defines the scene origin transform. This will become the parent transform for SceneLighting if
    //AlignSceneLightingWithSceneOrigin
    //If defined, the pinned model will be placed as a child of this transform so long as UseSceneOriginOrigination is True.
    //in other words, it will unpin the model and set the object as a child of the scene origin
    //This also implies that the PinnedContent has a scale that matches the scene scale. Otherwise any scale
    //problems will propagate to the pinned asset
    public Transform SceneOriginTransform;

    //Define what the pin locations should be when a model is freely pinned
	public Vector3 DefaultGroundPinLocation;
	public Vector3 DefaultGroundPinRotation;
	public Vector3 DefaultGroundPinScale;

    //The ColARTarget of the currently active page
    public ColARTarget page { get; private set; }
    public bool UpdateSceneOriginTransform;
	public bool UseNewPinningMethod;
	public bool isLocal;
	public Transform localGravityTransform;

	// Use this for initialization
	void Start () {
        // May be null when there is no ColARTarget above this object. Every use of page checks for
        // that.
        page = GetComponentInParent<ColARTarget>();
        // Start captures a baseline parent and transform, so Unpin works even before the first
        // pin. PinPreCameraAdjust captures them again on each pin.
        PinnableContentParent = PinnableContent.transform.parent;
        OriginalContentTransform = StoredTransform.CreateFrom(PinnableContent.transform, true);

        Register();
    }

    /// <summary>
    /// Register the pinnable with the Pinning Manager
    /// </summary>
    public void Register() {
        if (PinningManager.Instance != null) {
            // The result is ignored, so a failed registration goes unnoticed.
            if (PinningManager.Instance.Register(this)) {
            }
        }
    }

    /// <summary>
    /// Unregister the pinnable from the pinning manager
    /// </summary>
    public void Unregister() {
        if (PinningManager.Instance != null) {
            if (PinningManager.Instance.Unregister(this)) {
            }
        }
    }

    /// <summary>
    /// Unregister with the pinning manager
    /// </summary>
    private void OnDestroy()
    {
        Unregister();
    }

    /// <summary>
    /// Called by the pinning manager to prepare the object to be pinned against the provided camera
    /// </summary>
    /// <param name="camera"></param>
    public void PinPreCameraAdjust(Transform camera, bool resetPosition) {
        
        // Marks the page pinned before the content leaves the tracked hierarchy.
        if (page != null) {
            page.isPinned = true;
        }

        // Captured again so Unpin returns to the parent and pose in effect at pin time.
        PinnableContentParent = PinnableContent.transform.parent;
        OriginalContentTransform = StoredTransform.CreateFrom(PinnableContent.transform, true);

        //Set the parent of the content to the camera
        PinnableContent.transform.SetParent(camera, true);
        
        //If this is a wholeScene pin, the content needs to get centered to the camera
        if (resetPosition)
        {
            float cameraFov = ColARManager.Instance.ARCamera.fieldOfView;
            // Abs makes the maths work on the size of the FOV even if the camera reports it
            // negative.
            cameraFov = Mathf.Abs(cameraFov);
            //Using the AR camera's localPosition vs locationScale, determine the camera position
            float width = 2 * UntrackedPinLocation.z * Mathf.Tan(CameraFOVWhenSetup * .5f * Mathf.Deg2Rad);
            float unpinnedZLocation = (width * .5f) / Mathf.Tan(cameraFov * .5f * Mathf.Deg2Rad);

            // Only z is rescaled. x and y come straight from UntrackedPinLocation.
            Vector3 pinLocation = new Vector3(UntrackedPinLocation.x, UntrackedPinLocation.y, unpinnedZLocation);
            PinnableContent.transform.localPosition = pinLocation;
			PinnableContent.transform.localRotation = Quaternion.Euler(UntrackedPinRotation);
			PinnableContent.transform.localScale = UntrackedPinScale;
        }

        //If this is a model page, the gameObject will need to remain linked
        //back to VuforiaTracker (through ColARTarget) in case the user pins a model and wants to return to scene view
    }
    /// <summary>
    /// Called during the update
    /// </summary>
    /// <param name="newParent"></param>
    public void PinPostCameraAdjust(Transform newParent)
    {
        // worldPositionStays true keeps the content where it appears on screen under the new
        // parent.
        PinnableContent.transform.SetParent(newParent, true);
        //If this is not a free pinning, we need to hide the scene
        //otherwise the user will still see the object behind the pinned content
		if (page != null)
        {
			//Hide the scene or other components, if you'd like
            page.SetSceneVisible(false);
		}
    }

    //Initialize the scene lighting game object, caching it's original values
    //so it can be reset later, if necessary
    public void InitSceneLighting() {
        if (PinnableSceneLighting != null)
        {
            // The original parent and pose are cached for UnpinSceneLighting.
            PinnableSceneLightingParent = PinnableSceneLighting.transform.parent;
            OriginalSceneLightingTransform = StoredTransform.CreateFrom(PinnableSceneLighting.transform, true);
            if (AlignSceneLightingWithSceneOrigin && SceneOriginTransform != null)
            {
                PinnableSceneLighting.transform.SetParent(SceneOriginTransform, true);
            }
            else {
                PinnableSceneLighting.transform.SetParent(PinnableContent.transform, true);
            }
            //To represent an updated scene-origin transform, which can be 
            //caused by updated vumark IDs, this resets the transforms so all shadows
            //will align corrects
            SceneLightingToPinnedObjectTransform = StoredTransform.CreateFrom(PinnableSceneLighting.transform, true);
            PinnableSceneLighting.transform.SetParent(PinnableSceneLighting.transform, true);
        }

        // Runs even without scene lighting. The method checks for null itself.
        ResetSceneLightingTransformWRTPinnableContent();
    }
    /// <summary>
    /// Resets the transform of the PinnableSceneLighting WRT the PinnableContent position
    /// </summary>
    public void ResetSceneLightingTransformWRTPinnableContent() {
        if (PinnableSceneLighting != null)
        {
            //If the object was configured to align with the SceneOriginTransform, reset it to that
            if (AlignSceneLightingWithSceneOrigin && SceneOriginTransform != null)
            {
                PinnableSceneLighting.transform.SetParent(SceneOriginTransform, true);
            }
            else {
                //The object wasn't configured to align with the SceneOriginTransform, so align it with the PinnableContent
                PinnableSceneLighting.transform.SetParent(PinnableContent.transform, true);
            }

            //Set the SceneLighting to the original local transform it used when it was a child of the PinnableContent
            SceneLightingToPinnedObjectTransform.To(PinnableSceneLighting.transform);
        }
    }

    //Assigns the sceneLighting object a new parent, typically pointing
    //to the object that is being pinned
    public void PostPinSceneLighting(Transform PinnedSceneLightingTransform) {
        if (PinnableSceneLighting != null) {
            // The one-argument SetParent keeps the world pose.
            PinnableSceneLighting.transform.SetParent(PinnedSceneLightingTransform);
        }
    }

    //Unpins the sceneLighting object, resetting its parent and its local position
    public void UnpinSceneLighting() {
        if (PinnableSceneLighting != null) {
            PinnableSceneLighting.transform.SetParent(PinnableSceneLightingParent);
            // The original local pose is reapplied only if InitSceneLighting captured one.
            if (OriginalSceneLightingTransform != null)
            {
                OriginalSceneLightingTransform.To(PinnableSceneLighting.transform);
            }
        }
    }

    /// <summary>
    /// Unpins the content, resetting it's position WRT to the scene
    /// </summary>
    public void Unpin() {

        if (page != null) {
            // The page leaves the pinned state and shows its scene before the content is moved
            // back.
            page.ResetLostTrackingTime();
            page.isPinned = false;
            page.SetSceneVisible(true);
        }

        // Lighting may be a child of the content, so it is detached before the content is
        // reparented.
        UnpinSceneLighting();
        // worldPositionStays false lets the next line set the captured local pose exactly under
        // the original parent.
        PinnableContent.transform.SetParent(PinnableContentParent, false);
        OriginalContentTransform.To(PinnableContent.transform);

        //When the content is unpinned we need to indicate to the page the page should
        //return to scene view
		if (page != null) {
			// Runs after the content is back in place, so the page's visibility is decided from
			// the restored hierarchy.
			page.RefreshVisibility();
		}
	}
}
