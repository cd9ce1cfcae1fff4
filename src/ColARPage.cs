/*
 * Watches a tracked Vuforia image target for a colouring page and captures the page's colours as a
 * square texture. It then shows the page's scene content with that texture applied. Tracking
 * callbacks switch content on and off. Each frame, Update reprojects the four page corners and
 * waits until all of them have stayed on screen for GenerationDelay seconds. Capture then runs on
 * the CPU (the DoGrab coroutine, using either a homography or a 16-block thread-pool sampler) or
 * on the GPU (SetupTextureCaptureShader, finished by FirstShaderCaptureCallback). Both paths fill
 * ExtractedTexture and the static extractedPixels buffer, which every page instance shares. They
 * save the result, load the scene through StartScene and LoadStages, and Forget tears all of it
 * down again.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Vuforia;
using System;
using System.Collections;
using HutongGames.PlayMaker;
using System.Threading;
using System.Diagnostics;

/// <summary>
/// Sits under a Vuforia image target object, since Start reads the TrackableBehaviour from its
/// parent; the capture, texturing and scene lifecycle for that target all live here.
/// </summary>
public class ColARPage : ColARTarget {
    /// <summary>
    /// A page corner: Position is fixed in world space at Start, while vpPoint and onScreen are
    /// refreshed by UpdateCornerPoints on every tracked frame.
    /// </summary>
    public class CornerPoint {
        public Vector3 Position;
        public Vector3 vpPoint;
        public bool onScreen;
    }

    /// <summary>
    /// One thread-pool work item covering rows jA to jB-1 and columns iA to iB-1 of the extracted
    /// texture; it signals doneEvent when finished so GrabTextureBilinear can wait on all blocks
    /// together.
    /// </summary>
    private class PixelExtractor {
        private ManualResetEvent doneEvent;
        private int jA;
        private int jB;
        private int iA;
        private int iB;
        private ColARPage page;

        public PixelExtractor(ManualResetEvent doneEvent, ColARPage page, int jA, int jB, int iA, int iB) {
            this.doneEvent = doneEvent;
            this.page = page;
            this.jA = jA;
            this.jB = jB;
            this.iA = iA;
            this.iB = iB;
            // Leaves the event unsignalled, so WaitAll only returns for this block once
            // ThreadPoolCallback has set it.
            this.doneEvent.Reset();
        }

        public void ThreadPoolCallback(object threadContext) {
            int threadIndex = (int)threadContext;
            // Blocks cover disjoint row and column ranges, so no two work items write the same
            // element of extractedPixels.
            page.ProcessPixelGroup(jA, jB, iA, iB);
            doneEvent.Set();
        }
    }

    /// <summary>
    /// Order is fixed by Start as offsets from the target centre: 0 is (-w/2,-h/2), 1 is
    /// (-w/2,+h/2), 2 is (+w/2,+h/2), 3 is (+w/2,-h/2) in the XZ plane; ProcessPixelGroup and
    /// SetupTextureCaptureShader depend on this order.
    /// </summary>
    public CornerPoint[] cornerPoints = new CornerPoint[4];

    private ImageTarget target;
    private float targetWidth;
    private float targetHeight;
    private Vector3 targetCenter;
    /// <summary>
    /// Side length of the square extracted image; extractedPixels is stored row-major, so row j
    /// starts at index j * extractedTextureSize.
    /// </summary>
    protected int extractedTextureSize;
    /// <summary>
    /// Static, so one buffer is shared by every page; it is reused when the size matches and
    /// reallocated when the size changes.
    /// </summary>
    protected static Color32[] extractedPixels;

    /// <summary>
    /// Seconds all corners must stay visible before capture starts; with 1 second, being OK for 0.4
    /// s gives a generationWaitProgress of 0.4.
    /// </summary>
    private static readonly float GenerationDelay = 1f;

    /// <summary>
    /// Set once the manager announces its render texture is about to change; after that,
    /// UseColoringTexture binds the CPU copy instead of the live shader output.
    /// </summary>
    private bool RenderTextureChanged;
    /// <summary>
    /// Set by the grab helpers so GrabTexture can stop before building a texture from an incomplete
    /// buffer.
    /// </summary>
    private bool grabFailed;

    private GameObject captureCueGameObject;
    private GameObject maskGO;

    /// <summary>
    /// Visibility result that only changes on a transition, with timeCaptureBecameOK stamped at the
    /// moment it turns true.
    /// </summary>
    private bool okToGenerate = false;
    private float timeCaptureBecameOK;
    private float timeHasBeenOK;
    private float generationWaitProgress;

    private bool forgotten;
    /// <summary>
    /// Remembers the last applied visibility only so SetContentEnabled logs changes and not every
    /// call.
    /// </summary>
    private bool contentEnabled;
    /// <summary>
    /// True from the start of a capture until its completion; it stops Update from starting a
    /// second grab, and LoadStages waits on it.
    /// </summary>
    private bool generating;

    /// <summary>
    /// Local offsets from the target centre in the XZ plane: the corner at (-w/2, -h/2), plus
    /// full-width and full-height edge vectors.
    /// </summary>
    public Vector3 TargetBottomLeft { get; private set; }
    public Vector3 TargetRight { get; private set; }
    public Vector3 TargetUp { get; private set; }

    public Texture2D ExtractedTexture {
        get;
        protected set;
    }

    /// <summary>
    /// Per-page path of the most recent capture; for a PageCode of P1 it is
    /// &lt;pageTextureDirectory&gt;/P1/P1_last.png, overwritten on each capture.
    /// </summary>
    private string lastTextureFilename {
        get {
            return Path.Combine(GetTextureSaveDir(), PageCode + "_last.png");
        }
    }

    /// <summary>
    /// Unlike the private generating field, this is already true while the corners are being timed,
    /// before any grab starts, and stays true until Generated is set.
    /// </summary>
    public bool Generating {
        get {
            return !Generated && okToGenerate;
        }
    }

    public float GenerationWaitProgress {
        get {
            return generationWaitProgress;
        }
    }

    /// <summary>
    /// Millisecond timings of the last GrabTexture run, filled in and logged there.
    /// </summary>
    public long timeForPixelData { get; private set; }
    public long timeForColoringExtraction { get; private set; }
    public long timeForSetPixels { get; private set; }
    public long timeForTextureApply { get; private set; }

    /// <summary>
    /// Stores the Page whose sceneGO, pageInfo and localization data the rest of this class uses,
    /// so this must run before GetPageInfo or any content toggling.
    /// </summary>
    public void Register(Page p) {
        page = p;
        if (ColARManager.Instance != null) {
            ColARManager.Instance.RegisterPage(this);
        }
    }

    public void Deregister() {
        if (ColARManager.Instance != null) {
            ColARManager.Instance.DeregisterPage(this);
        }
    }

    /// <summary>
    /// Caches the target's size and centre, builds the corner points, and creates the cue and mask.
    /// It then forces the lost and forgotten state before subscribing to tracking events, so
    /// content starts hidden until Vuforia reports the target.
    /// </summary>
    void Start() {
        // Pages are often generated dynamically and placed under a scene object.
        PageTrackableBehaviour = transform.parent.GetComponent<TrackableBehaviour>();

        if (PageTrackableBehaviour == null) {
            Logger.LogError(this, "No trackable behaviour on page " + PageName);
        }

        // We have a more specific Vuforia object we can use for more data
        target = ((PageTrackableBehaviour as ImageTargetBehaviour)).ImageTarget;

        // Target size also gives us width and height in 3D space
        targetWidth = (PageTrackableBehaviour as ImageTargetBehaviour).GetSize().x;
        targetHeight = (PageTrackableBehaviour as ImageTargetBehaviour).GetSize().y;

        // Read once here; corner Positions are not recomputed later, and UpdateCornerPoints only
        // reprojects them. With size 0.2 x 0.3 at the origin, corner 0 is (-0.1, 0, -0.15) and
        // corner 2 is (0.1, 0, 0.15).
        targetCenter = this.PageTrackableBehaviour.transform.position;

        TargetBottomLeft = new Vector3(-targetWidth / 2, 0, -targetHeight / 2);
        TargetRight = new Vector3(targetWidth, 0, 0);
        TargetUp = new Vector3(0, 0, targetHeight);

        for (int i = 0; i < 4; i++)
            cornerPoints[i] = new CornerPoint();

        cornerPoints[0].Position = targetCenter + new Vector3(-targetWidth / 2, 0, -targetHeight / 2);
        cornerPoints[1].Position = targetCenter + new Vector3(-targetWidth / 2, 0, targetHeight / 2);
        cornerPoints[2].Position = targetCenter + new Vector3(targetWidth / 2, 0, targetHeight / 2);
        cornerPoints[3].Position = targetCenter + new Vector3(targetWidth / 2, 0, -targetHeight / 2);

        // side1 runs up the left edge (corner 0 to 1) and side2 up the right edge (corner 3 to 2);
        // ProcessPixelGroup slides along both to get the ends of each output row.
        side1 = cornerPoints[1].Position - cornerPoints[0].Position;
        side2 = cornerPoints[2].Position - cornerPoints[3].Position;

        captureCueGameObject = Utility.CreateCaptureCue(this);
        maskGO = Utility.CreateMask(this);

        arCam = ColARManager.Instance.ARCamera;

        // Forget returns early only while isLoading is true, and that is false at this point, so
        // the full reset runs.
        OnTrackingLost();
        Forget();

        PageTrackableBehaviour.RegisterTrackableEventHandler(this);
    }

    /// <summary>
    /// Any status other than DETECTED, TRACKED or EXTENDED_TRACKED, or tracking disabled in the
    /// manager, counts as lost. The new status is stored either way, because Forget reads it later
    /// to restore content.
    /// </summary>
    public override void OnTrackableStateChanged(
        TrackableBehaviour.Status previousStatus,
        TrackableBehaviour.Status newStatus) {
        if (ColARManager.Instance != null) {
            if (ColARManager.Instance.GetTrackingEnabled()
                && ((newStatus == TrackableBehaviour.Status.DETECTED) ||
                (newStatus == TrackableBehaviour.Status.TRACKED) ||
                (newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED))) {
                // This is a little paranoid as sometimes when you show one object it doesn't fire EXTENDED_TRACKED, so we keep it going
                OnTrackingFound();
            } else {
                OnTrackingLost();
            }
        }

        this.currentTrackingStatus = newStatus;
    }

    /// <summary>
    /// Toggles every Renderer and Collider under the scene object, inactive ones included, while
    /// leaving the GameObjects themselves active.
    /// </summary>
    void ShowHideByComponents(bool e)
    {
        Renderer[] renderers = page.sceneGO.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++) {
            renderers[i].enabled = e;
        }

        Collider[] colliders = page.sceneGO.GetComponentsInChildren<Collider>(true);
        for (int j = 0; j < colliders.Length; j++) {
            colliders[j].enabled = e;
        }
    }

    /// <summary>
    /// Applies the state on every call but logs only on change; the mask is shown only when content
    /// is on and page info asks for a mask, and is hidden whenever page info is missing.
    /// </summary>
    void SetContentEnabled(bool e) {
        if (e != contentEnabled)
            Logger.Log(this, "Showing content for " + PageCode + " (Trackable: " + PageTrackableBehaviour.TrackableName + "): " + e);
        contentEnabled = e;

        ShowHideByComponents(e);

        if (captureCueGameObject != null)
            captureCueGameObject.GetComponent<Renderer>().enabled = e;

        if (maskGO != null) {
            if (page != null && page.pageInfo != null) {
                maskGO.GetComponent<Renderer>().enabled = e && page.pageInfo.pageNeedsMask;
            } else {
                maskGO.GetComponent<Renderer>().enabled = false;
            }
        }
    }

    /// <summary>
    /// sceneActivationTime is moved only for an already generated page, so active time counts from
    /// the later of generation and reacquisition; the one-shot remainOnPage reset is consumed here.
    /// </summary>
    void OnTrackingFound() {
        SetContentEnabled(true);

        activationTime = Time.realtimeSinceStartup;
        Activations++;

        if (Generated) {
            sceneActivationTime = activationTime;
        }

        PageTracked = true;

        if (resetRemainOnPageWhenTrackingFound && remainOnPage) {
            remainOnPage = false;
            resetRemainOnPageWhenTrackingFound = false;
        }
    }

    /// <summary>
    /// With lockPageTracking set, content stays visible, but the deactivation time and active
    /// duration are still recorded; for example, activated at 10.0 and lost at 13.5 adds 3.5 to
    /// totalActiveTimeThisPopup, which Forget reports.
    /// </summary>
    void OnTrackingLost() {
        if (!lockPageTracking) {
            SetContentEnabled(false);
        }
        deactivationTime = Time.realtimeSinceStartup;

        if (PageTracked && Generated) {
            float duration = deactivationTime - sceneActivationTime;
            Logger.Log(this, "Page " + PageName + " was active for " + duration + " seconds");
            totalActiveTimeThisPopup += duration;
        }

        PageTracked = false;
    }

    public string GetTextureSaveDir() {
        return Path.Combine(PagePackManager.Instance.pageTextureDirectory, PageCode);
    }

    /// <summary>
    /// Runs colour analysis only when page info enables it; it needs a ColourAnalyzer component on
    /// the same object as the page info.
    /// </summary>
    public void PostProcessTexture(Texture2D tex) {
        if (GetPageInfo() != null && GetPageInfo().UsesColourAnalysis && tex != null) {
            GetPageInfo().GetComponent<ColourAnalyzer>().AnalyseColours(tex);
        }
    }

    /// <summary>
    /// Encodes ExtractedTexture to PNG, creates the directory, writes the file and marks both for
    /// no backup, timing the encode and the write separately. Any exception is logged and turns
    /// into false, and the timing log is then skipped.
    /// </summary>
    private bool SaveTexture(string filename) {

        Stopwatch sw = new Stopwatch();

        long eTime;
        long sTime;
        try {
            sw.Reset();
            sw.Start();
            byte[] bytes = ExtractedTexture.EncodeToPNG();
            sw.Stop();
            eTime = sw.ElapsedMilliseconds;

            string directory = Path.GetDirectoryName(filename);

            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            FileUtils.ConfigureFileForNoBackup(directory);
            sw.Reset();
            sw.Start();
            File.WriteAllBytes(filename, bytes);
            FileUtils.ConfigureFileForNoBackup(filename);
            sw.Stop();
            sTime = sw.ElapsedMilliseconds;
        } catch (Exception e) {
            Logger.LogError(this, e.ToString());
            return false;
        }

        Logger.Log(this, "Time to save last " + PageCode + ": Encode=" + eTime + "ms, Save=" + sTime + "ms");

        return true;
    }

    /// <summary>
    /// Each capture overwrites the same _last file, so only the newest capture survives under that
    /// name.
    /// </summary>
    private bool SaveTextureOnCapture() {
        if (ExtractedTexture == null) {
            Logger.LogError(this, "Cannot save last grabbed texture because it is null");
            return false;
        }

        return SaveTexture(lastTextureFilename);
    }

    /// <summary>
    /// In shader modes, the previous CPU copy is destroyed and replaced by a fresh copy of the live
    /// render texture before saving; the file name carries DateTime.Now.Ticks, so repeated saves
    /// produce separate files.
    /// </summary>
    public bool SaveCurrentTexture() {
        if (AppSettings.Instance.ExtractionUsesShader()) {
            if (ExtractedTexture != null) {
                Destroy(ExtractedTexture);
                ExtractedTexture = null;
            }
            ExtractedTexture = Utility.CopyRenderTexture(ColARManager.Instance.ShaderExtractor.Texture, TextureFormat.RGB24);
            PostProcessTexture(ExtractedTexture);
        }

        if (ExtractedTexture == null) {
            Logger.LogError(this, "Cannot save current texture because it is null");
            return false;
        }

        DateTime now = DateTime.Now;
        return SaveTexture(Path.Combine(GetTextureSaveDir(), PageCode + "_" + now.Ticks + ".png"));
    }

    public bool LastTextureExists() {
        return File.Exists(lastTextureFilename);
    }

    /// <summary>
    /// The 2x2 size is only a placeholder that LoadImage replaces with the PNG's own dimensions; a
    /// missing file or an IOException from the read both give null.
    /// </summary>
    public Texture2D GetLastTexture() {
        Texture2D loadedTexture = null;

        Logger.Log(this, "Getting last texture for " + PageCode);

        if (!LastTextureExists()) {
            Logger.Log(this, "Could not load last grabbed texture, file does not exist");
            return null;
        }

        try {
            byte[] loadedBytes = File.ReadAllBytes(lastTextureFilename);

            loadedTexture = new Texture2D(2, 2);
            loadedTexture.LoadImage(loadedBytes);
            loadedTexture.Apply();
        } catch (IOException) {
            Logger.Log(this, "Error loading last texture for " + PageCode);
        }

        return loadedTexture;
    }

    /// <summary>
    /// Cached in Start; GrabTexture reads its projection and view matrices at the start of each
    /// grab.
    /// </summary>
    Camera arCam;
    /// <summary>
    /// Step between samples, 1/(size-1), so index 0 maps to 0 and index size-1 maps to exactly 1;
    /// for size 512 it is about 0.00196.
    /// </summary>
    float delta;

    Vector3 side1;
    Vector3 side2;

    /// <summary>
    /// Rebuilt at the start of each GrabTexture and only read afterwards, including from the pool
    /// threads in ProcessPixelGroup.
    /// </summary>
    Matrix4x4 proj;
    Matrix4x4 view;
    Matrix4x4 projview;

    /// <summary>
    /// Projects with the cached matrices rather than the Camera, so pool threads can call it.
    /// Dividing by w gives x and y in -1..1, which map to 0..1 (-1 to 0, 0 to 0.5, 1 to 1); z
    /// carries the world z through unchanged, not depth.
    /// </summary>
    Vector3 WorldToViewportPoint(Vector3 p) {
        Vector4 clipSpace = projview * new Vector4(p.x, p.y, p.z, 1);
        Vector2 inScreen = new Vector2(
            clipSpace.x / clipSpace.w, clipSpace.y / clipSpace.w
        );

        return new Vector3(0.5f + inScreen.x * 0.5f, 0.5f + inScreen.y * 0.5f, p.z);
    }

    /// <summary>
    /// The camera frame for the current bilinear grab; GrabTexture clears it once the texture is
    /// built.
    /// </summary>
    PixelData pixelData;
    VideoFrameAccess videoFrame;

    /// <summary>
    /// For row j it finds that row's ends on the left and right edges, then steps across the row.
    /// Each output pixel copies the camera pixel its point lands on, with truncation and no
    /// filtering. So (j=0, i=0) samples corner 0, and (size-1, size-1) samples corner 2.
    /// </summary>
    void ProcessPixelGroup(int jA, int jB, int iA, int iB) {
        for (int j = jA; j < jB; j++) {
            float jStep = j * delta;
            Vector3 left = cornerPoints[0].Position + (side1 * jStep);
            Vector3 right = cornerPoints[3].Position + (side2 * jStep);
            Vector3 jSide = right - left;

            int jPixelStep = j * extractedTextureSize;

            for (int i = iA; i < iB; i++) {
                float iStep = i * delta;
                Vector3 p = left + (jSide * iStep);

                Vector3 vp = WorldToViewportPoint(p);

                // The viewport coordinate is calculated assuming the video picture is the FULL texture size.
                // In practice, it gets padded, so this offset is calculated at the beginning of the frame
                // so all the math works out.
                vp = videoFrame.AdjustPoint(vp);

                // Use Vuforia viewport point to get equivalent camera image point.
                int cx = (int)(vp.x * (pixelData.Width - 1));
                int cy = (int)(vp.y * (pixelData.Height - 1));

                // Output to blended image.
                extractedPixels[jPixelStep + i] = pixelData.pixels[cy * pixelData.Width + cx];
            }
        }
    }

    /// <summary>
    /// Uses Vuforia's camera image in the manager's pixel format. A null image sets grabFailed, and
    /// GrabTexture then reports failure. The stopwatch is left running, so GrabTexture's extraction
    /// time includes the ExtractTexture call.
    /// </summary>
    void GrabTextureHomography(Stopwatch sw) {
        Vuforia.Image camImage = Vuforia.CameraDevice.Instance.GetCameraImage(
            ColARManager.Instance.VideoFrame.pixelFormat
            );

        if (camImage == null) {
            Logger.LogError(this, "Camera image is null in GrabTextureHomography");
            grabFailed = true;
            return;
        }

        timeForPixelData = 0L;

        sw.Start();

        // Uses the same size rule as the bilinear path, based on the camera image dimensions.
        extractedTextureSize = Utility.ChooseExtractedTextureSize(camImage.Width, camImage.Height);

        Logger.Log(this, "Extracted texture size: " + extractedTextureSize);

        // Reallocates the shared buffer only when the size changed since the last grab.
        if (extractedPixels == null || extractedPixels.Length != (extractedTextureSize * extractedTextureSize)) {
            extractedPixels = new Color32[extractedTextureSize * extractedTextureSize];
        }
        ViewportBasedHomographyBasedTextureExtraction.ExtractTexture(
            camImage, extractedTextureSize, ref extractedPixels,
            PageTrackableBehaviour as ImageTargetBehaviour, ColARManager.Instance.ARCamera, false
            );
    }

    /// <summary>
    /// Splits the square into a 4x4 grid of groupSize blocks and runs each on the thread pool. For
    /// size 512, groupSize is 128, and block (j=1, i=2) covers rows 128-255 and columns 256-383.
    /// </summary>
    void GrabTextureBilinear(Action<bool> completionHandler, Stopwatch sw) {

        // Cached before sampling because ProcessPixelGroup reads videoFrame.AdjustPoint from the
        // pool threads.
        videoFrame = ColARManager.Instance.VideoFrame;

        sw.Start();
        pixelData = ColARManager.Instance.VideoFrame.GrabPixelData();
        sw.Stop();
        timeForPixelData = sw.ElapsedMilliseconds;

        // On an invalid frame the failure is reported right here; GrabTexture then sees grabFailed
        // and returns without calling the handler a second time.
        if (!pixelData.Valid) {
            pixelData = null;
            grabFailed = true;

            if (completionHandler != null) {
                completionHandler(false);
            }
            return;
        }

        extractedTextureSize = Utility.ChooseExtractedTextureSize(pixelData.Width, pixelData.Height);

        Logger.Log(this, "Extracted texture size: " + extractedTextureSize);

        delta = 1f / (extractedTextureSize - 1);

        sw.Reset();
        sw.Start();

        if (extractedPixels == null || extractedPixels.Length != (extractedTextureSize * extractedTextureSize)) {
            extractedPixels = new Color32[extractedTextureSize * extractedTextureSize];
        }

        ManualResetEvent[] resetEvents = new ManualResetEvent[16];
        PixelExtractor[] pes = new PixelExtractor[16];

        for (int i = 0; i < 16; i++) {
            resetEvents[i] = new ManualResetEvent(false);
        }

        int groupSize = extractedTextureSize / 4;
        int threadNum = 0;
        for (int j = 0; j < 4; j++) {
            for (int i = 0; i < 4; i++) {
                int iA = groupSize * i;
                int jA = groupSize * j;
                pes[threadNum] = new PixelExtractor(resetEvents[threadNum], this, jA, (jA + groupSize), iA, (iA + groupSize));
                threadNum++;
            }
        }

        for (int i = 0; i < 16; i++) {
            ThreadPool.QueueUserWorkItem(new WaitCallback(pes[i].ThreadPoolCallback), i);
        }

        // Blocks the calling frame until all 16 events are set or 5000 ms pass; the pixels are
        // uploaded only after this returns.
        WaitHandle.WaitAll(resetEvents, 5000);

        sw.Stop();
    }

    /// <summary>
    /// Takes fresh camera matrices, then dispatches on the extraction mode. On success it builds
    /// the texture from extractedPixels, uploads it, logs the timings, post-processes it and calls
    /// the handler with true; on failure it returns early.
    /// </summary>
    void GrabTexture(Action<bool> completionHandler) {
        Stopwatch sw = new Stopwatch();
        grabFailed = false;

        proj = arCam.projectionMatrix;
        view = arCam.worldToCameraMatrix;
        projview = proj * view;

        switch (AppSettings.Instance.ExtractionMode) {
            case AppSettings.ExtractionModes.Homography:
                GrabTextureHomography(sw);
                if (grabFailed && completionHandler != null) {
                    completionHandler(false);
                }
                break;

            case AppSettings.ExtractionModes.BilinearNonThreaded:
            case AppSettings.ExtractionModes.BilinearThreaded:
                GrabTextureBilinear(completionHandler, sw);
                break;
        }

        if (grabFailed) {
            return;
        }


        // The stopwatch was started inside the grab helper, so this covers the extraction work
        // done there.
        timeForColoringExtraction = sw.ElapsedMilliseconds;

        // The texture is recreated only when missing or resized: RGB24 with no mipmaps, bilinear
        // filtering and clamped edges.
        if (ExtractedTexture == null || ExtractedTexture.width != extractedTextureSize || ExtractedTexture.height != extractedTextureSize) {
            ExtractedTexture = new Texture2D(extractedTextureSize, extractedTextureSize, TextureFormat.RGB24, false);
            ExtractedTexture.filterMode = FilterMode.Bilinear;
            ExtractedTexture.wrapMode = TextureWrapMode.Clamp;
        }

        sw.Reset();
        sw.Start();
        ExtractedTexture.SetPixels32(extractedPixels);
        sw.Stop();

        timeForSetPixels = sw.ElapsedMilliseconds;

        sw.Reset();
        sw.Start();
        // Apply uploads the pixels set above to the GPU; without it the material would still show
        // the old contents.
        ExtractedTexture.Apply();
        sw.Stop();

        timeForTextureApply = sw.ElapsedMilliseconds;

        Logger.Log(this, "Time for pixel data: " + timeForPixelData);
        Logger.Log(this, "Time for extraction: " + timeForColoringExtraction);
        Logger.Log(this, "Time for set pixels: " + timeForSetPixels);
        Logger.Log(this, "Time for texture apply: " + timeForTextureApply);

        // Drops the frame reference so the camera data is not kept between captures.
        pixelData = null;

        PostProcessTexture(ExtractedTexture);

        if (completionHandler != null) {
            completionHandler(true);
        }
    }

    /// <summary>
    /// Reads the shared buffer row-major, at y * size + x; out-of-range coordinates or an empty
    /// buffer return false and leave color unchanged.
    /// </summary>
    public bool GetColorFromExtractedTexture(int x, int y, ref Color32 color) {

        if (extractedPixels == null) {
            Logger.Log(this, "No extracted pixels, can't get color at " + x + "x" + y);
            return false;
        }

        if (x < 0 || x >= extractedTextureSize || y < 0 || y >= extractedTextureSize) {
            Logger.Log(this, "Pixel position outside range: " + x + "x" + y);
            return false;
        }

        color = extractedPixels[(y * extractedTextureSize) + x];

        return true;
    }

    /// <summary>
    /// Averages a (2*windowSize+1) square centred on x,y, with integer truncation and alpha forced
    /// to 255; at x=0, y=0 with windowSize 2, only the 3x3 inside the image counts, so n is 9. A
    /// negative window gives n=0 and false.
    /// </summary>
    public bool GetAverageColorFromExtractedTexture(int x, int y, int windowSize, ref Color32 color) {
        // The window is clamped to the texture; false when none of it is inside.
        int n = 0, r = 0, g = 0, b = 0;
        for (int j = Math.Max(y - windowSize, 0); extractedPixels != null && j <= Math.Min(y + windowSize, extractedTextureSize - 1); j++) {
            for (int i = Math.Max(x - windowSize, 0); i <= Math.Min(x + windowSize, extractedTextureSize - 1); i++, n++) {
                Color32 c = extractedPixels[(j * extractedTextureSize) + i];
                r += c.r; g += c.g; b += c.b;
            }
        }
        if (n > 0) color = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), 255);
        return n > 0;
    }

    /// <summary>
    /// Converts 0..1 coordinates by truncation, so 0.5 on a 512 texture is pixel 256; nx=1 gives
    /// 512, which still finds pixels only when windowSize is at least 1.
    /// </summary>
    public bool GetAverageColorFromExtractedTextureNorm(float nx, float ny, int windowSize, ref Color32 color) {
        int x = (int)(nx * extractedTextureSize);
        int y = (int)(ny * extractedTextureSize);

        return GetAverageColorFromExtractedTexture(x, y, windowSize, ref color);
    }

    /// <summary>
    /// Assigns the texture as mainTexture on every non-null material in page info's list; a null
    /// texture or a missing list changes nothing.
    /// </summary>
    protected void SetMaterialTexture(Texture tex) {
        if (tex == null) {
            Logger.LogError(this, "Cannot set material texture to null on " + PageCode);
            return;
        }

        Logger.Log(this, "Setting texture");

        ColARPageInfo xsi = GetPageInfo();

        if (xsi != null) {
            if (xsi.materialsToTexture == null)
                return;

            foreach (Material mat in xsi.materialsToTexture) {
                if (mat != null) {
                    Logger.Log(this, "Setting texture on " + mat.name + " on page " + PageCode);
                    mat.mainTexture = tex;
                }
            }
        } else {
            Logger.Log(this, "Could not find Page Info");
        }
    }

    /// <summary>
    /// Needs Register to have set page; gives null when the page info is not a ColARPageInfo.
    /// </summary>
    public ColARPageInfo GetPageInfo() {
        return page.pageInfo as ColARPageInfo;
    }

    /// <summary>
    /// The choice is stored on page info so ToggleTexture and OnRenderTexturePreChange can reapply
    /// it later.
    /// </summary>
    public void UseCorrectTexture() {
        ColARPageInfo si = GetPageInfo();

        if (si == null) {
            Logger.LogError(this, "No page info (UseCorrectTexture)");
            return;
        }

        si.useCorrectTexture = true;

        this.SetMaterialTexture(si.correctTexture);
        PostProcessTexture(si.correctTexture);
    }

    /// <summary>
    /// In shader modes the live render texture is bound until RenderTextureChanged is set, after
    /// which the CPU copy is used. Colour analysis always runs on the CPU copy, whenever that copy
    /// exists.
    /// </summary>
    public void UseColoringTexture() {
        ColARPageInfo si = GetPageInfo();

        if (si == null) {
            Logger.LogError(this, "No page info (UseColoringTexture)");
            return;
        }

        if (AppSettings.Instance.ExtractionUsesShader() && !RenderTextureChanged) {
            this.SetMaterialTexture(ColARManager.Instance.ShaderExtractor.Texture);
        } else {
            this.SetMaterialTexture(ExtractedTexture);
        }

        if (ExtractedTexture != null) {
            PostProcessTexture(ExtractedTexture);
        }

        si.useCorrectTexture = false;
    }

    public void ToggleTexture() {
        Logger.Log(this, "Toggle texture on: " + PageCode);

        ColARPageInfo si = GetPageInfo();

        if (si == null) {
            Logger.LogError(this, "No page info (ToggleTexture)");
            return;
        }

        // Flips between the two modes using the flag each of them stores on page info.
        if (si.useCorrectTexture) {
            this.UseColoringTexture();
        } else {
            this.UseCorrectTexture();
        }
    }

    /// <summary>
    /// x and y must lie in 0..1. z is the distance from the camera (as given by
    /// Camera.WorldToViewportPoint in UpdateCornerPoints) and must lie between the near and far
    /// clip planes.
    /// </summary>
    public bool isViewportPointVisible(Vector3 vpPnt) {
        if (vpPnt.x < 0 || vpPnt.x > 1 || vpPnt.y < 0 || vpPnt.y > 1)
            return false;

        if (vpPnt.z < ColARManager.Instance.ARCamera.nearClipPlane || vpPnt.z > ColARManager.Instance.ARCamera.farClipPlane)
            return false;

        return true;
    }

    /// <summary>
    /// Indices outside 0..3 count as not visible.
    /// </summary>
    public bool isCornerPointVisible(int i) {
        if (i < 0 || i >= 4) {
            return false;
        }

        return isViewportPointVisible(cornerPoints[i].vpPoint);
    }

    public bool areAllCornerPointsVisible() {
        for (int i = 0; i < 4; i++) {
            if (!isCornerPointVisible(i)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Does nothing while a scene is loading, which is from StartScene until the last frame of
    /// LoadStages. Otherwise it reports view analytics, clears generation state, removes the UI,
    /// unloads the scene, shows the capture cue and marks tracking lost.
    /// </summary>
    public override void Forget() {

        if (isLoading) {
            return;
        }

        if (isPinned) {
            PinningManager.Instance.UnPin();
        }

        Logger.Log(this, "Forgetting page " + PageName);

        // Check if page was being viewed, to record analytics
        if (Generated) {
            page.TimesViewed++;

            // Duration = overall time page was ON SCREEN
            AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_PAGES, AnalyticsManager.GA_EV_POPUP, PageCode, Mathf.RoundToInt(totalActiveTimeThisPopup));
        }

        // Removing a handler that was never added is a no-op for C# events, so this runs
        // unconditionally.
        ColARManager.Instance.OnRenderTexturePreChange -= new ColARManager.RenderTexturePreChangeHandler(OnRenderTexturePreChange);

        remainOnPage = false;
        resetRemainOnPageWhenTrackingFound = false;

        if (lockPageTracking) {
            lockPageTracking = false;
        }

        // Generated is cleared before OnTrackingLost below, so that call adds no further active
        // time after the analytics event above.
        Generated = false;
        generationTime = 0;
        generationWaitProgress = 0f;
        generating = false;
        timeHasBeenOK = 0f;
        // Restarts the corner timer so a new capture needs another full GenerationDelay.
        timeCaptureBecameOK = Time.realtimeSinceStartup;
        UIController.Instance.RemovePageUI((GetPageInfo()));
        ResetScene();
        SetCueVisible(true);
        OnTrackingLost();

        // Sometimes the ordering is wrong and we fall in a state where we think we're still on the play screen but we're really on main, so we start
        // detecting petals but that piles up as we don't handle it properly, so we do it here in case
        if (UIController.Instance != null && UIController.Instance.GetCurrentScreen() == UIController.UIScreenID.Play) {
            // Uses the status stored by OnTrackableStateChanged, so a page still in view shows its
            // content again without a new tracking event.
            if (currentTrackingStatus == TrackableBehaviour.Status.DETECTED ||
                currentTrackingStatus == TrackableBehaviour.Status.TRACKED ||
                currentTrackingStatus == TrackableBehaviour.Status.EXTENDED_TRACKED) {
                OnTrackingFound();
            }
        }
    }

    /// <summary>
    /// Any status not listed leaves the colour blue.
    /// </summary>
    private void SetCueStatus(CueStatus status) {
        Color colour = Color.blue;

        switch (status) {
            case CueStatus.AllSeen:
                colour = CueOKColor;
                break;
            case CueStatus.NotAllSeen:
                colour = CueNotOKColor;
                break;
            case CueStatus.Processing:
                colour = CueProcessingColor;
                break;
        }

        captureCueGameObject.GetComponent<Renderer>().material.color = colour;
    }

    /// <summary>
    /// Calls SetActive only when the state actually changes.
    /// </summary>
    private void SetCueVisible(bool visible) {
        if (captureCueGameObject.activeSelf != visible)
            captureCueGameObject.SetActive(visible);
    }

    /// <summary>
    /// Shows the processing message, waits for the end of the frame, then notifies the manager and
    /// starts loading the scene before grabbing. GrabTexture runs synchronously, so its callback
    /// fires within this same step. On failure Generated stays false, so Update may grab again.
    /// </summary>
    IEnumerator DoGrab() {

        UIController.Instance.ShowProcessingMessage(true);

        yield return new WaitForEndOfFrame();

        ColARManager.Instance.OnPageCaptured(this);

        StartScene();

        GrabTexture((success) => {
            generating = false;

            if (success) {
                Generated = true;
                generationTime = Time.realtimeSinceStartup;
                sceneActivationTime = generationTime;
                ColARManager.Instance.OnPageGenerated(this);
                totalActiveTimeThisPopup = 0f;
                SaveTextureOnCapture();
            }

            UIController.Instance.ShowProcessingMessage(false);
        });
    }

    /// <summary>
    /// True from StartScene until the third frame of LoadStages; Forget is ignored during that
    /// window.
    /// </summary>
    bool isLoading = false;

    /// <summary>
    /// Stops at the first missing corner, which covers frames before Start has created them;
    /// onScreen also needs the page to be tracked.
    /// </summary>
    void UpdateCornerPoints() {
        for (int i = 0; i < 4; i++) {
            if (cornerPoints[i] == null) {
                return;
            }

            cornerPoints[i].vpPoint = ColARManager.Instance.ARCamera.WorldToViewportPoint(cornerPoints[i].Position);

            cornerPoints[i].onScreen = PageTracked && isCornerPointVisible(i);
        }
    }

    /// <summary>
    /// While the page is tracked, each frame reprojects the corners and debounces their visibility.
    /// It starts a capture once they have stayed OK for GenerationDelay, colours and shows the cue
    /// until the page is generated, and updates the scale after that.
    /// </summary>
    void Update() {
        if (PageTracked) {
            this.UpdateCornerPoints();
            this.OKThisUpdate = this.areAllCornerPointsVisible();

            // Normally if set up right we can just do it over and over but sometimes it seems to glitch out (possibly also what makes
            // corner points not visible) so we check for that glitching too.

            if (Unlocked && ContentReady && !UIController.Instance.UpdatePanelVisible) {
                // As soon as one of our conditions changes, we start/update a quick timer to limit any glitches
                if (this.OKThisUpdate != okToGenerate) {
                    // The timer restarts only on a not-OK to OK transition; going not-OK leaves
                    // generationWaitProgress at its last value.
                    if (this.OKThisUpdate) {
                        timeCaptureBecameOK = Time.realtimeSinceStartup;
                    }

                    okToGenerate = this.OKThisUpdate;
                }


                if (okToGenerate) {
                    // Deal with the regeneration case
                    if (Generated) {
                        // This updates each frame if you are a dynamic texture extractor, there is not much point in doing this here if you are
                        // a traditional homography extractor as it is expensive
                        if (AppSettings.Instance.ExtractionMode == AppSettings.ExtractionModes.ShaderBasedRealtime) {
                            // Only the realtime shader mode refreshes the homography every frame
                            // after generation; other modes keep the first capture.
                            SetupTextureCaptureShader();
                        }
                    } else if (!generating) {
                        // Don't keep grabbing until we're sure
                        if (generationWaitProgress == 1) {
                            // Set before starting either path, so later frames do not start a
                            // second capture.
                            generating = true;

                            if (!AppSettings.Instance.ExtractionUsesShader()) {
                                StartCoroutine(DoGrab());
                            } else {
                                SetupTextureCaptureShader();
                            }
                        }

                        timeHasBeenOK = Time.realtimeSinceStartup - timeCaptureBecameOK;
                        generationWaitProgress = Mathf.Clamp01(timeHasBeenOK / GenerationDelay);
                    }

                    this.SetCueStatus(generating ? CueStatus.Processing : CueStatus.AllSeen);
                } else {
                    this.SetCueStatus(CueStatus.NotAllSeen);
                }
                // The cue stays visible only until the page has been generated.
                this.SetCueVisible(!Generated);
            } else {
                SetCueVisible(false);
            }

            if (Unlocked && Generated) {
                UpdateScale();
            }
        } else {
            // Clearing okToGenerate makes the next sighting a fresh transition that restarts the
            // timer.
            okToGenerate = false;
            OKThisUpdate = false;
            SetCueVisible(false);
        }
    }

    /// <summary>
    /// Finds the page corners in the video image, normalises them by image size and then scales
    /// them by the image-to-texture ratio, because the video texture is padded. A corner at x=320
    /// in a 640-wide image inside a 1024-wide texture becomes 0.5 and then 0.3125. A homography
    /// from the unit square to those UVs drives the extraction shader.
    /// </summary>
    private void SetupTextureCaptureShader() {
        VuforiaRenderer.VideoTextureInfo ti = VuforiaRenderer.Instance.GetVideoTextureInfo();

        Vector2[] points = ViewportBasedHomographyBasedTextureExtraction.getPageCornersInBackgroundTexture(
            new Rect(0, 0, ti.imageSize.x, ti.imageSize.y),
            PageTrackableBehaviour as ImageTargetBehaviour, ColARManager.Instance.ARCamera, false
            );

        // Ideally do a nice full-frame map but this works too. UVs that go past 1 = clamp.
        for (int i = 0; i < 4; i++) {
            points[i].x /= ti.imageSize.x;
            points[i].y /= ti.imageSize.y;
        }

        float dx = (float)ti.imageSize.x / (float)ti.textureSize.x;
        float dy = (float)ti.imageSize.y / (float)ti.textureSize.y;

        for (int i = 0; i < 4; i++) {
            points[i].x *= dx;
            points[i].y *= dy;
        }

        Vector2[] fPoints = new Vector2[4];
        fPoints[0] = new Vector2(0, 0);
        fPoints[1] = new Vector2(1, 0);
        fPoints[2] = new Vector2(1, 1);
        fPoints[3] = new Vector2(0, 1);

        // fPoints lists the unit square's corners in the same order as the page corners returned
        // above.
        float[] H = ViewportBasedHomographyBasedTextureExtraction.CalcHomography(fPoints, points);

        // The 3x3 result fills the upper-left of a 4x4 for SetMatrix, with row 0 taking H[0], H[3]
        // and H[6].
        Matrix4x4 m = new Matrix4x4();
        m.m00 = H[0];
        m.m01 = H[3];
        m.m02 = H[6];
        m.m03 = 0;

        m.m10 = H[1];
        m.m11 = H[4];
        m.m12 = H[7];
        m.m13 = 0;

        m.m20 = H[2];
        m.m21 = H[5];
        m.m22 = H[8];
        m.m23 = 0;

        m.m30 = 0;
        m.m13 = 0;
        m.m23 = 0;
        m.m33 = 0;

        ColARManager.Instance.ShaderExtractor.Material.SetMatrix("homography", m);

        // The background texture is bound only once Vuforia reports video background info.
        if (VuforiaRenderer.Instance.IsVideoBackgroundInfoAvailable()) {
            ColARManager.Instance.ShaderExtractor.Material.SetTexture("_MainTex", ColARManager.Instance.BackgroundPlane.GetComponent<Renderer>().material.mainTexture);
        }

        // Only the first capture adds FirstShaderCaptureCallback; realtime recaptures after
        // generation skip it.
        if (!Generated) {
            ColARManager.Instance.ShaderExtractor.callback += FirstShaderCaptureCallback;
        }

        ColARManager.Instance.ShaderExtractor.Capture();
    }

    /// <summary>
    /// Removes itself from the extractor callback so it runs once per generation, and listens for
    /// render texture changes. It copies the GPU result into ExtractedTexture and the shared pixel
    /// buffer when no copy exists. Unlike DoGrab, it starts the scene only after capture, and
    /// clears generating first so LoadStages does not wait.
    /// </summary>
    private void FirstShaderCaptureCallback() {
        RenderTextureChanged = false;
        ColARManager.Instance.OnRenderTexturePreChange += OnRenderTexturePreChange;
        ColARManager.Instance.ShaderExtractor.callback -= FirstShaderCaptureCallback;

        if (ExtractedTexture == null) {
            ExtractedTexture = Utility.CopyRenderTexture(ColARManager.Instance.ShaderExtractor.Texture, TextureFormat.RGB24);
            extractedTextureSize = ExtractedTexture.width;
            extractedPixels = ExtractedTexture.GetPixels32();
            SaveTextureOnCapture();
            PostProcessTexture(ExtractedTexture);
        }

        generating = false;
        Generated = true;
        generationTime = Time.realtimeSinceStartup;
        sceneActivationTime = generationTime;
        ColARManager.Instance.OnPageCaptured(this);
        StartScene();
        ColARManager.Instance.OnPageGenerated(this);
        totalActiveTimeThisPopup = 0f;
        UIController.Instance.ShowProcessingMessage(false);
    }

    /// <summary>
    /// A one-shot handler: it snapshots the live render texture before the change if no copy
    /// exists. It then sets RenderTextureChanged so the coloring mode binds that snapshot, and
    /// reapplies whichever texture mode page info has selected.
    /// </summary>
    private void OnRenderTexturePreChange() {
        ColARManager.Instance.OnRenderTexturePreChange -= OnRenderTexturePreChange;
        RenderTextureChanged = true;
        if (ExtractedTexture == null) {
            ExtractedTexture = Utility.CopyRenderTexture(ColARManager.Instance.ShaderExtractor.Texture, TextureFormat.RGB24);
            extractedTextureSize = ExtractedTexture.width;
            extractedPixels = ExtractedTexture.GetPixels32();
        }

        ColARPageInfo si = GetPageInfo();

        if (si == null) {
            Logger.LogError(this, "No page info (ToggleTexture)");
            return;
        }

        if (si.useCorrectTexture) {
            this.UseCorrectTexture();
        } else {
            this.UseColoringTexture();
        }
    }

    /// <summary>
    /// Broadcasts the FSM reset, unloads content, notifies the manager, stops extended tracking if
    /// the page uses it, and destroys the captured texture.
    /// </summary>
    void ResetScene() {
        PlayMakerCustomUtils.BroadcastFSMEvent("reset", this.gameObject);
        ContentManager.Instance.UnloadSceneContent(page);
        ColARManager.Instance.NotifySceneEnd(this);

        if (GetPageInfo() != null && GetPageInfo().UsesExtendedTracking) {
            ImageTargetBehaviour its = PageTrackableBehaviour as ImageTargetBehaviour;
            if (its != null) {
                its.ImageTarget.StopExtendedTracking();
            }
            Logger.Log(this, "Extended Tracking Disabled by Playmaker for page: " + PageCode);
        }

        Destroy(ExtractedTexture);
        ExtractedTexture = null;
    }

    float timeStartedLoading;

    /// <summary>
    /// Marks loading so Forget is ignored until LoadStages finishes, and passes PostLoad to the
    /// content manager as the load callback.
    /// </summary>
    void StartScene() {
        timeStartedLoading = Time.realtimeSinceStartup;
        isLoading = true;
        ContentManager.Instance.LoadSceneContent(page, PostLoad);
        this.ResetScale();
    }

    /// <summary>
    /// Starts LoadStages, then turns on extended tracking for pages whose info asks for it;
    /// ResetScene turns it off again.
    /// </summary>
    void PostLoad(GameObject _contentGO) {
        StartCoroutine(LoadStages());

        if (GetPageInfo() != null && GetPageInfo().UsesExtendedTracking) {
            ImageTargetBehaviour its = PageTrackableBehaviour as ImageTargetBehaviour;
            if (its != null) {
                its.ImageTarget.StartExtendedTracking();
            }
            Logger.Log(this, "Extended Tracking Enabled for page: " + PageCode);
        }
    }

    /// <summary>
    /// Waits until any capture finishes, which matters on the DoGrab path where the scene starts
    /// loading before the grab. It then sets up the UI, shares the localization manager and binds
    /// the coloring texture. The reset, begin and loading-done steps are spread over three frames.
    /// </summary>
    IEnumerator LoadStages() {
        while (generating) {
            yield return new WaitForEndOfFrame();
        }

        GameObject ui = null;

        if (GetPageInfo() != null) {
            ui = UIController.Instance.SetPageUI((GetPageInfo()), GetPageInfo().uiPrefabGO);
        }


        if (page.localizationManager != null) {
            if (page.pageGO != null) {
                ColARPageLocalize[] locs = page.pageGO.GetComponentsInChildren<ColARPageLocalize>(true);
                foreach (var loc in locs) {
                    loc.localizationManager = page.localizationManager;
                }
            }

            if (ui != null) {
                ColARPageLocalize[] locs = ui.GetComponentsInChildren<ColARPageLocalize>(true);
                foreach (var loc in locs) {
                    loc.localizationManager = page.localizationManager;
                }
            }
        }

        UseColoringTexture();

        SetCueVisible(false);
        // Content is shown only if the page is tracked now, since it may have been lost during
        // loading.
        SetContentEnabled(PageTracked);

        ColARManager.Instance.NotifySceneStart(this);

        // First frame, scene is reset
        yield return new WaitForEndOfFrame();
        PlayMakerCustomUtils.BroadcastFSMEvent("reset", this.gameObject);

        // Second frame, scene is begun
        yield return new WaitForEndOfFrame();
        PlayMakerCustomUtils.BroadcastFSMEvent("begin", this.gameObject);

        // Third frame, end of loading to allow animations to go!
        yield return new WaitForEndOfFrame();
        isLoading = false;
    }

    /// <summary>
    /// 0 at or nearer than near, 1 at or beyond far, and linear in between; with near 0.2, far 1.0
    /// and a distance of 0.6 it returns 0.5.
    /// </summary>
    public float GetProximity(float near, float far) {
        Vector3 diff = ColARManager.Instance.ARCamera.transform.position - PageTrackableBehaviour.transform.position;
        float dist = diff.magnitude;
        float prox = Mathf.Clamp01((dist - near) / (far - near));
        return prox;
    }

    /// <summary>
    /// The captured texture is a runtime object, so it is destroyed with the page.
    /// </summary>
    private void OnDestroy() {
        if (ExtractedTexture != null) {
            Destroy(ExtractedTexture);
            ExtractedTexture = null;
        }
    }

    /// <summary>
    /// Reapplies the current tracking state to the content, renderers and colliders.
    /// </summary>
    public override void RefreshVisibility() {
        SetContentEnabled(PageTracked);
    }

    public override Transform GetTrackableTransform() {
        return PageTrackableBehaviour.transform;
    }
}
