/*
 * Detaches the content of a registered PagePinningManager from Vuforia target tracking and holds
 * it in place, either free in space driven by the device gyroscope or placed on a ground plane. A
 * page first calls Register; Pin then stops the ObjectTracker, moves the Vuforia camera and
 * trackable to the origin, starts gyro mode, and folds the content's pose into PinObjectTransform.
 * While gyro mode is on, Update re-applies gyro rotation, yaw calibration and zoom scale on every
 * frame. UnPin undoes these steps in reverse and restarts tracking. The pin and unpin steps share
 * rp, isPinned, sceneOrigin, the calibration angles and the zoom values.
 */
using UnityEngine;
using UnityEngine.UI;//needed for UI.
using System.Collections;
using System.Collections.Generic;
using Vuforia;
using System.IO;

    /// <summary>
    /// Expected to exist once in the scene; other code reaches it through Instance.
    /// </summary>
    public class PinningManager : MonoBehaviour
    {
        /// <summary>
        /// Filled lazily by Instance on its first use.
        /// </summary>
        private static PinningManager _instance;
        
        /// <summary>
        /// Handlers receive the registered page; OnPinned fires after the content has been placed
        /// and OnUnpinned after it has been restored.
        /// </summary>
        public delegate void PinningEvent(PagePinningManager page);
        public event PinningEvent OnPinned;
        public event PinningEvent OnUnpinned;

        /// <summary>
        /// None is the mode while nothing is pinned, and DeactivatePinning returns to it.
        /// </summary>
        public enum PinnedTrackingMode { None, GyroFree, GyroGround };


        /// <summary>
        /// Only read in the GyroGround branch of ActivatePinningMode, where it chooses
        /// camera-relative placement over a ray cast to the ground.
        /// </summary>
        public bool SupportPinningAnywhere = false;
        /// <summary>
        /// Pinned content is parented under this transform; its pose is captured in
        /// ActivatePinningMode and written back in DeactivatePinning.
        /// </summary>
        public Transform PinObjectTransform;
        public Transform UnpinnedContentTransform;
        public Transform PinnedSceneLightingTransform;
        public Transform StagingTransform;

        //* Stored Transfrom to keep the data when pinned and then resume to the original tranform when the object is unpinned.
        StoredTransform InitialPinObjectTransform;
        /// <summary>
        /// Created by Pin only when the page has a SceneOriginTransform, and destroyed by UnPin
        /// after the content has been moved back out of it.
        /// </summary>
        Transform sceneOrigin;

        public GameObject ARCameraGO;
        /// <summary>
        /// Gates the per-frame gyro, calibration and scale work in Update.
        /// </summary>
        bool gyroTrackingEnabled;
    
        public GameObject GroundPlane;
        public Material GroundPlaneMaterial;
        public float GroundDistanceFromCamera = 35.0f;
        /// <summary>
        /// Read from the material in Start and written back in OnDestroy and after each successful
        /// ground placement.
        /// </summary>
        float initialGroundPlaneShadowIntensity;

        /// <summary>
        /// Holds the scene gravity from before Pin changed it, so UnPin can restore it.
        /// </summary>
        Vector3 originalGravity = Vector3.down;

        /// <summary>
        /// Subtracted from the measured gyro yaw to form calibrationYAngle; nothing in this class
        /// assigns it.
        /// </summary>
        float initialYAngle;
        /// <summary>
        /// Set at the end of each ApplyGyroRotation call to the camera's world yaw.
        /// </summary>
        float appliedGyroYAngle;
        /// <summary>
        /// Example: a gyro yaw of 75 and an initialYAngle of 0 give 75, so ApplyCalibration turns
        /// the camera back by 75 about world Y, and the pinned view starts from yaw 0.
        /// </summary>
        float calibrationYAngle;
        /// <summary>
        /// Set by Pin and read by UnPin.
        /// </summary>
        float pinStartTime;

        // Variables used by pincing scale from mini model.
        protected float currentScaleValue = 1f;
        /// <summary>
        /// ResetZoomValues sets this to the current scale of PinObjectTransform and sets the
        /// maximum to twice that value.
        /// </summary>
        protected float minScaleValue = 1.0f;
        protected float maxScaleValue = 2.0f;
        protected float targetScaleValue = 1.0f;
        /// <summary>
        /// Written directly only by ResetZoomValues; everything else goes through the ZoomedIn
        /// property so that the target scale follows.
        /// </summary>
        bool zoomedIn = false;

        /// <summary>
        /// The PinFromPrefab overloads replace this list, and the page's own MaterialsToTexture is
        /// appended to it.
        /// </summary>
        public List<Material> pinnablePrefabMaterialsToTexture;
        public GameObject pinnablePrefab;
        public string pinnablePrefabTextureFilename;
        /// <summary>
        /// The instance of pinnablePrefab created by PinFromPrefab; it is destroyed before a new
        /// one is made and also in CleanupPinFromPrefab.
        /// </summary>
        private GameObject pinnablePrefabGO;
        private Texture2D pinnablePrefabTexture;


        /// <summary>
        /// Returns the cached instance and searches the scene only while it is null, so a missing
        /// component makes this return null.
        /// </summary>
        public static PinningManager Instance {
            get {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<PinningManager>();
                }
                return _instance;
            }
        }
     
        public PinnedTrackingMode pinnedMode { get; private set; }

        /// <summary>
        /// The single registered page; Register replaces it and Unregister clears it.
        /// </summary>
        public PagePinningManager rp { get; private set; }

        /// <summary>
        /// Only Pin sets this to true; UnPin, Register and Unregister set it back to false.
        /// </summary>
        public bool isPinned { get; private set; }

        // Use this for initialization
        void Start()
        {
            // Ground shadows are turned off until a ground placement succeeds, and the gyro is
            // enabled so that its attitude is ready when Pin runs.
            pinnedMode = PinnedTrackingMode.None;
            initialGroundPlaneShadowIntensity = GroundPlaneMaterial.GetFloat("_ShadowIntensity");
            GroundPlaneMaterial.SetFloat("_ShadowIntensity", 0);

            Input.gyro.enabled = true;
        }

        void OnDestroy()
        {
            // Puts the shadow value that Start read back into the material, undoing the zeroing
            // done here and in DeactivatePinning.
            GroundPlaneMaterial.SetFloat("_ShadowIntensity", initialGroundPlaneShadowIntensity);
        }

        /// <summary>
        /// If rp still points to a previous page that is pinned, UnPin restores that content before
        /// rp is replaced. The new page starts unpinned and this always returns true.
        /// </summary>
        public bool Register(PagePinningManager _rp)
        {
            if (rp != null)
                rp.Unregister();

            UnPin();
            rp = _rp;
            isPinned = false;

            return true;
        }

        /// <summary>
        /// Returns false without changing anything when another page is registered; otherwise it
        /// unpins and clears the registration.
        /// </summary>
        public bool Unregister(PagePinningManager _rp)
        {
            if (rp != _rp)
                return false;

            UnPin();
            rp = null;
            isPinned = false;

            return true;
        }

        public void UnPin()
        {
            // Does nothing unless a page is registered and pinned, so repeated calls are harmless.
            if (rp != null && isPinned)
            {
                PinningDragManager.Instance.ResetTransforms();
                if (rp.SceneOriginTransform != null && sceneOrigin != null)
                {
                    // The content is moved back under PinObjectTransform, keeping its world pose,
                    // before sceneOrigin is destroyed; destroying a GameObject also destroys its
                    // children.
                    rp.PinnableContent.transform.SetParent(PinObjectTransform, true);
                    Destroy(sceneOrigin.gameObject);
                }

                rp.Unpin();
                // Restores the camera and PinObjectTransform to their pre-pin state and ends gyro
                // tracking, so Update stops steering the camera.
                DeactivatePinning();
                isPinned = false;
                if (rp.page != null)
                {
                    // The reverse of the call in Pin: the trackable goes to the world origin and
                    // the Vuforia camera moves with it, so their relative pose stays the same.
                    ZeroTransformKeepRelationship(rp.page.GetTrackableTransform(), VuforiaBehaviour.Instance.transform);
                }
                // Restarts the tracker that Pin stopped, so the target can be found again.
                ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
                if (objectTracker != null)
                    objectTracker.Start();
                // Notify any local FSMs that a target was unpinned.
                PlayMakerCustomUtils.BroadcastFSMEvent("ObjectUnpinned", rp.PinnableContent);



                if (OnUnpinned != null)
                    OnUnpinned(rp);

                float timeInPin = Time.timeSinceLevelLoad - pinStartTime;

                // Uses the same flag that Pin checked before saving originalGravity, so gravity is
                // only written back when Pin changed it.
                if (rp.SetGravityWhenPinned)
                {
                    // set gravity back to the application that calls this function.
                    Physics.gravity = originalGravity;
                }
            }
        }

        /// <summary>
        /// Pin the registered content.
        /// </summary>
        public void Pin(bool forceResetTracking = false)
        {
            // Does nothing when no page is registered or the content is already pinned.
            if (rp != null && !isPinned)
            {
                // False only when the page is currently tracked and no reset was forced. It is
                // passed to PinPreCameraAdjust and decides below whether content under sceneOrigin
                // is re-centred on PinObjectTransform.
                bool objectTrackerStart = true;

                if (!forceResetTracking)
                {
                    if (rp.page != null && rp.page.PageTracked)
                    {
                        objectTrackerStart = false;
                    }
                }

                // Need to stop Object Tracker in order to clear the current target.
                // Otherwise, if the content has moved away from the target, the tracker
                // may try to jup back to it once the content is unpinned, even if the
                // user is viewing a different part of the scene.

                ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
                if (objectTracker != null)
                    objectTracker.Stop();

                // Init scene lighting now begins event or sequence to set light
                // texture parameters on tracking, rather than on pin.
                rp.InitSceneLighting();

                // Prepare active tracker for pinning.
                if (rp.page != null)
                {
                    // Moves the Vuforia camera to the world origin and carries the trackable with
                    // it, so the content keeps its place relative to the camera.
                    ZeroTransformKeepRelationship(VuforiaBehaviour.Instance.transform, rp.page.GetTrackableTransform());
                }
                else
                {
                    // With no page, the Vuforia camera's local pose is simply reset.
                    VuforiaBehaviour.Instance.transform.localPosition = Vector3.zero;
                    VuforiaBehaviour.Instance.transform.localRotation = Quaternion.identity;
                }

                PinningDragManager.Instance.ButtonPressed();


                // PinPreCameraAdjust receives the camera before ActivatePinningMode turns it to
                // the gyro attitude. ActivatePinningMode captures PinObjectTransform before it is
                // changed, and ApplyCalibration then removes the starting yaw.
                rp.PinPreCameraAdjust(Camera.main.transform, objectTrackerStart);
                ActivatePinningMode(PinnedTrackingMode.GyroFree);
                ApplyCalibration();

                rp.PinPostCameraAdjust(PinObjectTransform);

                // For the front camera, the content is turned 180 degrees about its local Z.
                if (ColARManager.Instance.CameraDirection == CameraDevice.CameraDirection.CAMERA_FRONT)
                    rp.PinnableContent.transform.Rotate(new Vector3(0, 0, 180.0f));

                // PinObjectTransform takes the content's world pose and scale, and the content is
                // reset to local identity under it.
                ApplyChildTransformToParent(PinObjectTransform, rp.PinnableContent.transform);


                Vector3 PinObjectScale = PinObjectTransform.localScale;
                Vector3 PinObjectPosition = PinObjectTransform.localPosition;

                // The position is divided by the scale just before the scale is reset to one. For
                // example, a localPosition of (2,0,4) with scale 2 becomes (1,0,2) with scale 1.
                PinObjectTransform.localPosition = new Vector3(PinObjectPosition.x / PinObjectScale.x, (PinObjectPosition.y) / PinObjectScale.y, (PinObjectPosition.z) / PinObjectScale.z);
                PinObjectTransform.localScale = Vector3.one;
                isPinned = true;

                // Turns on renderers and colliders, including inactive ones. ResetZoomValues then
                // runs after the scale was set to one, which gives a minimum of 1 and a maximum of
                // 2.
                ShowModel();

                // Reset zoom / scale.
                ResetZoomValues();

                // Notify any local FSMs that a target was pinned.
                PlayMakerCustomUtils.BroadcastFSMEvent("ObjectPinned", rp.PinnableContent);

                // Raised before gravity and the scene origin are set up, so handlers see the
                // content before it is re-parented under sceneOrigin.
                if (OnPinned != null)
                    OnPinned(rp);

                pinStartTime = Time.timeSinceLevelLoad;

                // Adjust gravity direction.
                if (rp.SetGravityWhenPinned)
                {
                    // store gravity
                    originalGravity = Physics.gravity;
                    // When isLocal is set, the page's gravity vector is treated as a direction in
                    // localGravityTransform's space and converted to world space.
                    if (rp.isLocal)
                    {
                        Physics.gravity = rp.localGravityTransform.TransformDirection(rp.GravityVectorWhenPinned);
                    }
                    else
                    {
                        Physics.gravity = rp.GravityVectorWhenPinned;
                    }
                }

                if (rp.SceneOriginTransform != null)
                {
                    // A new origin object is created on each pin; UnPin destroys it.
                    sceneOrigin = new GameObject("Pinned Scene Origin").transform;
                    sceneOrigin.SetParent(PinObjectTransform);
                    // The origin takes its rotation either from the page's SceneOriginTransform or
                    // from PinObjectTransform, according to UseSceneOriginOrientation. The same
                    // choice is repeated in Update and PinOnScreen.
                    sceneOrigin.SetPositionAndRotation(rp.SceneOriginTransform.position,rp.UseSceneOriginOrientation? rp.SceneOriginTransform.rotation:PinObjectTransform.rotation);

                    //Use sceneOrigin as the transform to pin relative to when pinning objects in local mode.
                    rp.PinnableContent.transform.SetParent(sceneOrigin, true);

                    // When tracking is not carried over, PinObjectTransform is moved again onto
                    // the content's pose now that the content sits under sceneOrigin.
                    if (objectTrackerStart)
                    {
                        //The content and pin object transforms are all good to go, so now put the content as a child of the object transform.
                        //This way the content is pinned to the object transform. At this point it's at 0,0,0 relative to it.
                        ApplyChildTransformToParent(PinObjectTransform, rp.PinnableContent.transform);
                    }

                    // The drag manager moves sceneOrigin when one exists, and PinObjectTransform
                    // otherwise.
                    PinningDragManager.Instance.Init(sceneOrigin);
                }
                else
                {
                    PinningDragManager.Instance.Init(PinObjectTransform);
                }
                rp.PostPinSceneLighting(PinnedSceneLightingTransform);


                Transform t = rp.PinnableContent.transform;
                // t and PinnableContent.transform are the same transform, so the next two lines
                // write the same scale: the page's mirrored scale for a mirrored camera, otherwise
                // one.
                Vector3 mirrorScale = ColARManager.Instance.CameraMirrored ? rp.cameraMirroredScaleTransform : Vector3.one;
                rp.PinnableContent.transform.localScale = mirrorScale;
                t.localScale = mirrorScale;

            }
        }

        /// <summary>
        /// Puts _t1 at the world origin with identity rotation while keeping _t2's pose relative to
        /// _t1. _t2 is parented under _t1 only for a moment and then returned to its old parent.
        /// Example: with an unrotated _t1 at (0,0,5) and _t2 at (0,0,0), afterwards _t1 is at
        /// (0,0,0) and _t2 is at (0,0,-5).
        /// </summary>
        void ZeroTransformKeepRelationship(Transform _t1, Transform _t2)
        {
            Transform parent = _t2.parent;
            _t2.SetParent(_t1,true);
            _t1.position = Vector3.zero;
            _t1.rotation = Quaternion.identity;
            _t2.SetParent(parent,true);
        }

        /// <summary>
        /// The child's world position and axes are read before the parent moves. The parent takes
        /// them on, and its scale is multiplied by the child's local scale, so a parent scale of 1
        /// and a child scale of 2 give 2 on the parent. The child is then reset to local identity
        /// under it.
        /// </summary>
        void ApplyChildTransformToParent(Transform parent, Transform child)
        {

            parent.position = child.TransformPoint(Vector3.zero);
            parent.rotation = Quaternion.LookRotation(child.TransformVector(Vector3.forward), child.TransformVector(Vector3.up));
            parent.localScale = new Vector3(parent.localScale.x * child.localScale.x, parent.localScale.y * child.localScale.y, parent.localScale.z * child.localScale.z);


            child.localPosition = Vector3.zero;
            child.localRotation = Quaternion.identity;
            child.localScale = Vector3.one;
        }

        /// <summary>
        /// The GameObject argument is not used; the call toggles between Pin and UnPin based on
        /// isPinned.
        /// </summary>
        public void PinButtonPushed(GameObject go)
        {
            if (!isPinned)
            {
                Pin();
            }
            else
            {
                UnPin();
            }
        }

        void Update()
        {
            // The Vuforia camera is held at its local origin so that only the gyro steers
            // ARCameraGO. ApplyCalibration has to follow ApplyGyroRotation because the gyro step
            // overwrites the whole local rotation.
            if (gyroTrackingEnabled)
            {
                VuforiaBehaviour.Instance.transform.localPosition = Vector3.zero;
                VuforiaBehaviour.Instance.transform.localRotation = Quaternion.identity;
                ApplyGyroRotation();
                ApplyCalibration();
                UpdateScale();
            }

            //Update the scene origin position.
            if (isPinned && sceneOrigin!=null && rp!=null && rp.UpdateSceneOriginTransform)
            {

                // sceneOrigin follows the page's SceneOriginTransform on every frame, and the
                // content's snapshot is written back after the move.
                StoredTransform stCache = StoredTransform.CreateFrom(rp.PinnableContent.transform);
                
                sceneOrigin.SetPositionAndRotation(rp.SceneOriginTransform.position, rp.UseSceneOriginOrientation ? rp.SceneOriginTransform.rotation : PinObjectTransform.rotation);
                
                stCache.To(rp.PinnableContent.transform);
                


            }

        }

        /// <summary>
        /// The camera's local rotation is set from the gyro attitude; for the front camera the X
        /// and Z Euler angles are negated. The fixed rotations that follow map the gyro frame onto
        /// the scene, and the resulting world yaw is stored for calibration.
        /// </summary>
        void ApplyGyroRotation()
        {
            // Apply gyro rotation. 
            if (ColARManager.Instance.CameraDirection == CameraDevice.CameraDirection.CAMERA_FRONT)
            {
                Vector3 eulerAttitude = Input.gyro.attitude.eulerAngles;
                ARCameraGO.transform.localRotation = Quaternion.Euler(-eulerAttitude.x, eulerAttitude.y, -eulerAttitude.z);
            }
            else
            {
                ARCameraGO.transform.localRotation = Input.gyro.attitude;
            }
            ARCameraGO.transform.Rotate(0f, 0f, 180f, Space.Self); // Swap "handedness" of quaternion from gyro.
            ARCameraGO.transform.Rotate(90f, 180f, 0f, Space.World); // Rotate to make sense as down is down


            if (ColARManager.Instance.CameraDirection == CameraDevice.CameraDirection.CAMERA_FRONT)
            {
                ARCameraGO.transform.Rotate(0f, 0f, 180f, Space.Self);
            }


            appliedGyroYAngle = ARCameraGO.transform.eulerAngles.y;
        }

        /// <summary>
        /// Turns the camera back by calibrationYAngle about world Y. This is not cumulative only
        /// because ApplyGyroRotation has reset the rotation beforehand.
        /// </summary>
        void ApplyCalibration()
        {            
            // Update the calibration.
            ARCameraGO.transform.Rotate(0f, -calibrationYAngle, 0f, Space.World);
        }

        /// <summary>
        /// Captures PinObjectTransform's pose so that DeactivatePinning can restore it, sets its
        /// whole hierarchy to the Default layer, and starts gyro tracking. For None no branch runs,
        /// so only the capture, the layer change and the drag settings take effect.
        /// </summary>
        public void ActivatePinningMode( PinnedTrackingMode mode)
        {

            //* Fill Stored Transform class *//
            InitialPinObjectTransform = StoredTransform.CreateFrom(PinObjectTransform, true);

            // Set the layer to Default.
            SetLayerRecursive(PinObjectTransform, LayerMask.NameToLayer("Default"));

            switch (mode)
            {
                case PinnedTrackingMode.GyroFree:
                    ApplyGyroRotation();
                    calibrationYAngle = appliedGyroYAngle - initialYAngle; // Offsets the y angle in case it wasn't 0 at edit time. 
                    gyroTrackingEnabled = true;
                    break;

                case PinnedTrackingMode.GyroGround:
                    if (SupportPinningAnywhere)
                    {
                        // PinObjectTransform is parented to the camera for a moment, so the gyro
                        // and calibration rotations carry it along. It is then returned to its old
                        // parent at its new world pose.
                        Transform backup = PinObjectTransform.parent;
                        PinObjectTransform.SetParent(ARCameraGO.transform, true);

                        ApplyGyroRotation();
                        calibrationYAngle = appliedGyroYAngle - initialYAngle;

                        // The second gyro call resets the rotation after the first was used only
                        // to measure the yaw, so calibration is applied exactly once.
                        ApplyGyroRotation();
                        ApplyCalibration();

                        PinObjectTransform.SetParent(backup, true);

                        gyroTrackingEnabled = true;

                        GroundPlane.SetActive(true);
                    }
                    else
                    {
                        ApplyGyroRotation();
                        calibrationYAngle = appliedGyroYAngle - initialYAngle; // Offsets the y angle in case it wasn't 0 at edit time. 
                        gyroTrackingEnabled = true;

                        GroundPlane.SetActive(true);
                        // Needs a registered page, since the default ground location comes from
                        // rp.
                        PlaceOnGroundAtPoint(rp.DefaultGroundPinLocation);
                    }
                    break;
            }

            pinnedMode = mode;

            // Make sure we're using common method.
            PinningDragManager drag = FindObjectOfType<PinningDragManager>();
            if (drag != null)
            {
                // Pinned content is dragged with Y and Z translation swapped, and Y rotation is
                // unlocked only when the page asks for it.
                drag.swapTranslateYZaxis = true;

                if (rp != null)
                {
                    // lockYRotation is true by default, so just match pinning manager's state.
                    drag.lockYRotation = !rp.UnlockYAxis;
                }
            }
        }

        /// <summary>
        /// Undoes ActivatePinningMode for the current mode: the camera's local pose is reset,
        /// PinObjectTransform's captured pose is restored, and gyro tracking stops. With mode None
        /// only the drag settings are reset.
        /// </summary>
        public void DeactivatePinning()
        {
            switch (pinnedMode)
            {
                case PinnedTrackingMode.GyroFree:
                    // Reset Position to world anchor..
                    if (ARCameraGO != null)
                    {
                        ARCameraGO.transform.localPosition = new Vector3(0, 0, 0);
                        ARCameraGO.transform.localRotation = Quaternion.identity;
                    }

                    // Set the transform to it's initial parameter.
                    if (PinObjectTransform != null)
                    {
                        // Writes back the snapshot taken in ActivatePinningMode.
                        InitialPinObjectTransform.To(PinObjectTransform);
                    }
                     
                    gyroTrackingEnabled = false;
                    GroundPlaneMaterial.SetFloat("_ShadowIntensity", 0);
                    break;

                case PinnedTrackingMode.GyroGround:
                    // Reset Position to world anchor..
                    if (ARCameraGO != null) {
                        ARCameraGO.transform.localPosition = new Vector3 (0, 0, 0);
                        ARCameraGO.transform.localRotation = Quaternion.identity;
                    }

                    // Set the transform to it's initial parameter.
                    if (PinObjectTransform != null)
                    {
                        InitialPinObjectTransform.To(PinObjectTransform);
                    }
                    gyroTrackingEnabled = false;
                    // Only the ground mode hides the ground plane; both modes zero the shadow.
                    GroundPlane.SetActive(false);
                    GroundPlaneMaterial.SetFloat("_ShadowIntensity", 0);
                    break;
            }

            pinnedMode = PinnedTrackingMode.None;

            PinningDragManager drag = FindObjectOfType<PinningDragManager>();
            if (drag != null)
            {
                drag.swapTranslateYZaxis = false;
                // Puts the drag manager back to its unpinned settings.
                drag.lockYRotation = true;
            }
        }

        /// <summary>
        /// Place on ground at point.
        /// </summary>
        void PlaceOnGroundAtPoint(Vector3 position)
        {
            // Casts two rays down the ground plane's normal, one from the given point and one from
            // the camera, hitting only the GroundPlane layer. Only when both hit is the pin placed
            // at the object hit. It then faces away from the spot under the camera, with the
            // plane's up axis as up, plus the page's default rotation offset. If either ray
            // misses, nothing changes.
            Camera cam = ARCameraGO.GetComponentInChildren<Camera>();
            Ray objectRay = new Ray(position, GroundPlane.transform.TransformDirection(-Vector3.up));
            Ray crosshairRay = new Ray(cam.transform.position, GroundPlane.transform.TransformDirection(-Vector3.up));

            RaycastHit objectHit;
            RaycastHit crosshairHit;
            int GroundPlaneLayer = LayerMask.GetMask("GroundPlane");

            if (Physics.Raycast(objectRay, out objectHit, Mathf.Infinity, GroundPlaneLayer) && Physics.Raycast(crosshairRay, out crosshairHit, Mathf.Infinity, GroundPlaneLayer))
            {
				PinObjectTransform.position = objectHit.point;
                PinObjectTransform.rotation =  Quaternion.LookRotation (objectHit.point - crosshairHit.point, GroundPlane.transform.TransformDirection(Vector3.up))* Quaternion.Euler(rp.DefaultGroundPinRotation) ;
				PinObjectTransform.localScale = rp.DefaultGroundPinScale;
				ShowModel ();

                GroundPlaneMaterial.SetFloat("_ShadowIntensity", initialGroundPlaneShadowIntensity);
            }
        }



        /// <summary>
        /// Moves already pinned content to a screen point. The content is first reset to local
        /// identity under PinObjectTransform, then PinObjectTransform is placed either by a ray
        /// cast to the ground or at a distance along the camera ray.
        /// </summary>
        public void PinOnScreen(Vector3 ScreenPosition)
        {
            Camera cam = ARCameraGO.GetComponentInChildren<Camera>();

            // Reset the content and pin location tranforms
            rp.ResetSceneLightingTransformWRTPinnableContent();

            PinnedSceneLightingTransform.rotation = Quaternion.identity;

            if (sceneOrigin != null)
            {
                rp.PinnableContent.transform.SetParent(PinObjectTransform, true);
            }

            rp.PinnableContent.transform.localPosition = Vector3.zero;
            rp.PinnableContent.transform.localRotation = Quaternion.identity;
            rp.PinnableContent.transform.localScale = Vector3.one;

            if (pinnedMode==PinnedTrackingMode.GyroGround)
            {

                // Same placement as PlaceOnGroundAtPoint, except the object ray goes from the
                // camera through the screen point.
                Ray objectRay = cam.ScreenPointToRay(ScreenPosition);
                Ray crosshairRay = new Ray(cam.transform.position, GroundPlane.transform.TransformDirection(-Vector3.up));

                RaycastHit objectHit;
                RaycastHit crosshairHit;
                int GroundPlaneLayer = LayerMask.GetMask("GroundPlane");

                if (Physics.Raycast(objectRay, out objectHit, Mathf.Infinity, GroundPlaneLayer) && Physics.Raycast(crosshairRay, out crosshairHit, Mathf.Infinity, GroundPlaneLayer))
                {
                    PinObjectTransform.position = objectHit.point;
                    PinObjectTransform.rotation = Quaternion.LookRotation(objectHit.point - crosshairHit.point, GroundPlane.transform.TransformDirection(Vector3.up)) * Quaternion.Euler(rp.DefaultGroundPinRotation);
                    PinObjectTransform.localScale = rp.DefaultGroundPinScale;
                    ShowModel();

                    GroundPlaneMaterial.SetFloat("_ShadowIntensity", initialGroundPlaneShadowIntensity);
                }
            }
            else
            {
                Ray objectRay = cam.ScreenPointToRay(ScreenPosition);

                float vFov = ColARManager.Instance.ARCamera.fieldOfView;

                vFov = Mathf.Abs(vFov);

                // The frustum height at the page's free-pin distance under the FOV used at setup,
                // then the distance at which the current FOV sees the same height. Example:
                // distance 1 at 60° gives a height of 1.155; a current FOV of 60 gives a length of
                // 1, and 40 gives 1.586.
                float CameraFrustumHeight = 2.0f * rp.FreePinDistanceFromCamera * Mathf.Tan(rp.CameraFOVWhenSetup * 0.5f * Mathf.Deg2Rad);
                float UnitRayLengthForPin = (CameraFrustumHeight * 0.5f) / (Mathf.Tan(vFov * 0.5f * Mathf.Deg2Rad));

                // The length is measured along the ray from the camera, not as depth straight
                // ahead.
                Vector3 PinInitialPosition = objectRay.origin + (objectRay.direction * UnitRayLengthForPin); //The new position of pin object
                
                PinObjectTransform.position = PinInitialPosition;

                Vector3 EulerCameraAngle = cam.transform.rotation.eulerAngles;
                // Composes yaw, pitch and roll in the order Unity uses for Euler angles, which
                // rebuilds the camera's world rotation.
                PinObjectTransform.rotation = (Quaternion.AngleAxis(EulerCameraAngle.y, Vector3.up) * Quaternion.AngleAxis(EulerCameraAngle.x, Vector3.right) * Quaternion.AngleAxis(EulerCameraAngle.z, Vector3.forward)); // apply the rotation of the camera to the local transform;
                PinObjectTransform.localScale = Vector3.one;

                // For the front camera, 180 is added to the page's untracked Z rotation, matching
                // the 180° turn applied in Pin.
                float z_correction = rp.UntrackedPinRotation.z;

                if(ColARManager.Instance.CameraDirection == CameraDevice.CameraDirection.CAMERA_FRONT)
                {
                    z_correction += 180;
                }

                if (rp.SceneOriginTransform != null && sceneOrigin != null)
                {
                    // The content's snapshot survives moving sceneOrigin to its source transform.
                    StoredTransform stCache = StoredTransform.CreateFrom(rp.PinnableContent.transform);
                    sceneOrigin.SetPositionAndRotation(rp.SceneOriginTransform.position, rp.UseSceneOriginOrientation ? rp.SceneOriginTransform.rotation : PinObjectTransform.rotation);
                    stCache.To(rp.PinnableContent.transform);
                }


                // Apply the rotation, set by the DefaultUntrackedPin script
				rp.PinnableContent.transform.localRotation = Quaternion.Euler (new Vector3(rp.UntrackedPinRotation.x, rp.UntrackedPinRotation.y, z_correction));
                
                // Moves the rotation just set on the content into PinObjectTransform and leaves
                // the content at identity.
                ApplyChildTransformToParent(PinObjectTransform, rp.PinnableContent.transform);
            }

            // Re-parents the content under sceneOrigin. It then changes PinObjectTransform's
            // rotation using one of two formulas chosen by UseNewPinningMethod, and its position
            // using sceneOrigin.
            if (rp.SceneOriginTransform != null && sceneOrigin != null)
            {
                sceneOrigin.SetPositionAndRotation(rp.SceneOriginTransform.position, rp.UseSceneOriginOrientation ? rp.SceneOriginTransform.rotation : PinObjectTransform.rotation);
                rp.PinnableContent.transform.SetParent(sceneOrigin, true);

                if (rp.UseNewPinningMethod)
                {
                    PinObjectTransform.rotation = PinObjectTransform.rotation *(Quaternion.Inverse(sceneOrigin.rotation) * PinObjectTransform.rotation);
                }
                else
                {
                    PinObjectTransform.rotation = Quaternion.Inverse(sceneOrigin.transform.rotation) * PinObjectTransform.rotation * PinObjectTransform.rotation;
                }

                // The new position is the old one plus its offset from sceneOrigin. For example, a
                // pin at (1,0,0) with the origin at (0,0,0) moves to (2,0,0).
                PinObjectTransform.position = PinObjectTransform.position + (PinObjectTransform.position - sceneOrigin.position);

                StoredTransform stCache = StoredTransform.CreateFrom(rp.PinnableContent.transform);
                // Moves sceneOrigin again after PinObjectTransform has changed, restoring the
                // content's snapshot as Update does.
                sceneOrigin.SetPositionAndRotation(rp.SceneOriginTransform.position, rp.UseSceneOriginOrientation ? rp.SceneOriginTransform.rotation : PinObjectTransform.rotation);
                stCache.To(rp.PinnableContent.transform);
            }

            // Give the lighting object the correct texture
            rp.PostPinSceneLighting(PinnedSceneLightingTransform);

            rp.PinnableContent.transform.localScale = ColARManager.Instance.CameraMirrored ? rp.cameraMirroredScaleTransform : Vector3.one;


            // The zoom range is taken again from PinObjectTransform's new scale.
            ResetZoomValues();
        }
     
        /// <summary>
        /// The true argument includes inactive children, so every renderer and collider under the
        /// pin is turned on.
        /// </summary>
        void ShowModel()
        {
            // Set all the renderers and colliders (that are on the pinned object) to enabled.

            Renderer[] renderers = PinObjectTransform.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
            {
                r.enabled = true;
            }

            Collider[] colliders = PinObjectTransform.GetComponentsInChildren<Collider>(true);
            foreach (var c in colliders)
            {
                c.enabled = true;
            }
        }

        /// <summary>
        /// The counterpart of ShowModel; it turns off all renderers and colliders under the pin,
        /// including inactive ones.
        /// </summary>
        void HideModel()
        {
            // Set all the renderers and colliders (that are on the pinned object) to disabled. 

            Renderer[] renderers = PinObjectTransform.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
            {
                r.enabled = false;
            }

            Collider[] colliders = PinObjectTransform.GetComponentsInChildren<Collider>(true);
            foreach (var c in colliders)
            {
                c.enabled = false;
            }
        }

        /// <summary>
        /// Depth first, covering the whole hierarchy under t.
        /// </summary>
        void SetLayerRecursive(Transform t, int LayerMask)
        {
            // Set the object and all children to this LayerMask
            t.gameObject.layer = LayerMask;
            for(int i=0;i< t.childCount;i++)
            {
                SetLayerRecursive(t.GetChild(i), LayerMask);
            }
        }

        public bool ZoomedIn
        {
            get { return zoomedIn; }
            // Setting the flag only chooses the target scale; UpdateScale moves toward it over
            // later frames.
            set
            {
                zoomedIn = value;
                targetScaleValue = zoomedIn ? maxScaleValue : minScaleValue;
            }
        }

        /// <summary>
        /// Jumps the current scale straight to the minimum without easing, then aims there.
        /// </summary>
        public void LockScale()
        {
            currentScaleValue = minScaleValue;
            ZoomedIn = false;
        }

        /// <summary>
        /// Runs only from Update while gyro tracking is on. Each call moves by twice
        /// RealTime.deltaTime, so going from 1 to 2 takes about half a second of accumulated
        /// deltaTime. The scale is written only while it is still moving.
        /// </summary>
        protected void UpdateScale()
        {
            // Lerp in the new scale over time so it smoothly scales when touched.
            if (!Mathf.Approximately(currentScaleValue, targetScaleValue))
            {
                currentScaleValue = Mathf.MoveTowards(currentScaleValue, targetScaleValue, RealTime.deltaTime * 2.0f);

                if(PinObjectTransform!=null)
                    PinObjectTransform.localScale = new Vector3(currentScaleValue, currentScaleValue, currentScaleValue);
            }
        }

        public void ResetScale()
        {
            ZoomedIn = false;
        }

        public void ToggleScale()
        {
            ZoomedIn = !ZoomedIn;
        }

        // Resets the zoom value min and max when content is pinned.
        void ResetZoomValues()
        {
            // Reset the min scale and interpolation status.

            minScaleValue = PinObjectTransform.localScale.x;
            // Only the X scale is read, so the zoom is uniform. Example: an X scale of 1.5 gives a
            // range from 1.5 to 3, starting at 1.5 and not zoomed in.
            maxScaleValue = minScaleValue * 2;
            currentScaleValue = minScaleValue;
            targetScaleValue = minScaleValue;
            zoomedIn = false;
        }


        /**** PINNING A EXTERNAL ASSET, not based on a linked model instance ****/

        public void PinFromPrefab(GameObject prefab, string texFile)
        {
            // Starts from an empty list, so only the prefab's own MaterialsToTexture get the
            // texture.
            pinnablePrefab = prefab;
            pinnablePrefabMaterialsToTexture = new List<Material>();
            pinnablePrefabTextureFilename = texFile;
            PinFromPrefab();
        }

        public void PinFromPrefab(GameObject prefab, List<Material>mTT, string texFile)
        {
            pinnablePrefab = prefab;
            // The caller's list is kept and appended to, and CleanupPinFromPrefab clears it.
            pinnablePrefabMaterialsToTexture = mTT;
            pinnablePrefabTextureFilename = texFile;
            PinFromPrefab();
        }

        // Pin using the prefab
        public void PinFromPrefab()
        {

            // Start by destroying prefab if it exists and destroy texture if it exists
            if (pinnablePrefabGO!=null)
            {
                // Unpins before destroying the previous instance, so its content is not left as
                // the pinned content.
                UnPin();
                Destroy(pinnablePrefabGO);
            }


            if (pinnablePrefabTexture != null)
            {
                Destroy(pinnablePrefabTexture);
            }

            // Parented with worldPositionStays false, so the instance keeps its prefab-local pose
            // under UnpinnedContentTransform.
            pinnablePrefabGO = Instantiate(pinnablePrefab, Vector3.zero, Quaternion.identity);
            pinnablePrefabGO.transform.SetParent(UnpinnedContentTransform,false);


            PagePinningManager prefabPageManager = pinnablePrefabGO.GetComponent<PagePinningManager>();
            if (prefabPageManager == null)
                prefabPageManager = pinnablePrefabGO.GetComponentInChildren<PagePinningManager>();

            // Without a PagePinningManager the new instance is destroyed and nothing is
            // registered. The previous instance has already been destroyed by then, but the old
            // registration stays.
            if (prefabPageManager == null)
            {
                Destroy(pinnablePrefabGO);
                return;
            }


            if (pinnablePrefabMaterialsToTexture == null)
                pinnablePrefabMaterialsToTexture = new List<Material>();

            // The page's materials are added to the list; calling again with the same list adds
            // them a second time.
            if(prefabPageManager.MaterialsToTexture!=null)
                pinnablePrefabMaterialsToTexture.AddRange(prefabPageManager.MaterialsToTexture);

            // A texture is loaded only when both a filename and at least one material are present.
            if (!string.IsNullOrEmpty(pinnablePrefabTextureFilename) && pinnablePrefabMaterialsToTexture.Count > 0)
            {
                // If the prefab has materials to texture and a filename to use, then load it in
                // we start by destroying the last texture
                if (pinnablePrefabTexture != null)
                {
                    Destroy(pinnablePrefabTexture);
                }

                // called to load bytefile
                pinnablePrefabTexture = new Texture2D(0, 0);
                // LoadImage replaces the 0×0 texture with the decoded image's size. If
                // ReadAllBytes throws, the exception leaves the instance created but unregistered.
                var bytes = File.ReadAllBytes(pinnablePrefabTextureFilename);

                pinnablePrefabTexture.LoadImage(bytes);
                bytes = null;

                // applying texture
                foreach (Material m in pinnablePrefabMaterialsToTexture)
                {
                    // Every listed material shares the one texture, which is destroyed on the next
                    // load or in the cleanup.
                    m.mainTexture = pinnablePrefabTexture;
                }
            }

            // Only registers the page; Pin still has to be called.
            Register(prefabPageManager);
        }

        public void CleanupPinFromPrefab()
        {
            // Unpins first, so the content is restored before its GameObject is destroyed.
            UnPin();

            if (pinnablePrefabGO != null)
            {
                Destroy(pinnablePrefabGO);
            }

            if (pinnablePrefabTexture != null)
            {
                Destroy(pinnablePrefabTexture);
            }

            // If the caller's list was passed in, that list is the one emptied here.
            if(pinnablePrefabMaterialsToTexture!=null)
                pinnablePrefabMaterialsToTexture.Clear();
        }

        public void StageThenPin()
        {
            // Pin runs from a coroutine one frame-end later.
            StartCoroutine(StageThenPinCO());
        }


        IEnumerator StageThenPinCO()
        {
            // The content's parent is saved before staging; when there is no content it is null
            // and nothing is moved.
            Transform originalTransform = (rp != null && rp.PinnableContent != null) ? rp.PinnableContent.transform.parent : null;
            if(rp!=null && rp.PinnableContent!=null)
            {
                // SetParent keeps the world pose here and when the content is put back.
                rp.PinnableContent.transform.SetParent(StagingTransform);
            }

            yield return new WaitForEndOfFrame();

            if (rp != null && rp.PinnableContent != null)
            {
                rp.PinnableContent.transform.SetParent(originalTransform);
            }

            // Pin runs even when no page is registered, and in that case it does nothing.
            Pin();
        }
    }
