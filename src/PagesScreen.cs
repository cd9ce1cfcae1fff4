/*
 * Shows one page pack's pages and a full-screen preview of a chosen page. The preview can include
 * the user's last coloured capture, and the screen can open the page's printable PDF behind a
 * parental gate. InitializePagePackDisplay builds a PagePackUIItem whose page clicks start the
 * ShowPreview coroutine. ShowPreview requests textures from TextureManager and waits on loading
 * flags that PreviewLoaded and ColouredPreviewLoaded clear, then sizes and fades in the preview.
 * PagePackRemoved and PagePackAdded share pendingPackCode so a pack being replaced by a new
 * version is rebuilt when it returns. A PDF that is not yet downloaded is fetched, and Update
 * opens it once the download becomes Valid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class PagesScreen : UIScreen
{
    private bool screenActive;
    /// <summary>
    /// Both aspects are height divided by width, the form ComputeSize expects.
    /// </summary>
    private float coloredAspect = 1;
    private float uncoloredAspect = 1;

    public GameObject fullScreenPreviewHolderGO;
    public Collider fullScreenPreviewCollider;
    public UITexture fullScreenPreviewTexture;
    public UITexture fullScreenPreviewTextureColored;
    public UILabel fullScreenPreviewPageNameLabel;
    public UILabel fullScreenPreviewPageDescriptionLabel;
    public UILabel fullScreenPreviewPagePackLabel;
    public GameObject pdfButtonGO;
    public GameObject infoGroupGO;
    /// <summary>
    /// Resting spot of the small tilted coloured thumbnail, taken from the scene layout in Start.
    /// </summary>
    private Vector3 coloredPageHomePosition;

    public GameObject pagePackPrefab;

    public UILabel visitLabel;
    public GameObject pagePacksGroup;
    public float pagePackTableWidth { get; private set; }
    public int numPagesPerRow { get; private set; }

    private Texture2D currentPreviewTexture;
    private Texture2D currentPreviewTextureColored;
    private PageUIItem currentPreviewUIItem;
    private bool hasColoredTexture;
    public UISprite PDFDownloadSprite;
    private PagePackUIItem currentPagePackUIItem;

    private bool pdfDownloadInitiated;

    //When a PagePack is being updated, queue it up for setting when removal is complete
    private string pendingPackCode = string.Empty;

    /// <summary>
    /// Each flag is set true just before a texture request and cleared by its load callback;
    /// ShowPreview waits on it.
    /// </summary>
    private bool loadingPreview = true;
    private bool loadingColouredPreview = true;

    private void SetUIForPagePack(PagePack pagePack)
    {
        Logger.Log(this, "Adding UI item for page pack: " + pagePack.code);

        // Remove existing pack game object from the table
        ClearPagesScreen();

        GameObject go = NGUITools.AddChild(pagePacksGroup.gameObject, pagePackPrefab);
        UIWidget uiWidget = go.GetComponent<UIWidget>();
        currentPagePackUIItem = go.GetComponent<PagePackUIItem>();
        currentPagePackUIItem.Initialize(pagePack);
        currentPagePackUIItem.DoLayout(pagePackTableWidth);

        currentPagePackUIItem.OnPageButtonClicked += delegate(GameObject sender)
        {
            PageUIItem pageItem = sender.GetComponent<PageUIItem>();
            StartCoroutine(ShowPreview(pageItem));
        };
        // Clearing the pending code means a later PagePackAdded for the same pack does not rebuild
        // the screen a second time.
        pendingPackCode = string.Empty;

        StartCoroutine(UpdatePagesScreenAnchors(uiWidget));
    }

    /// <summary>
    /// Anchoring waits for the end of the frame, after the newly added widget has been set up.
    /// </summary>
    private IEnumerator UpdatePagesScreenAnchors(UIWidget widget)
    {
        yield return new WaitForEndOfFrame();
        widget.SetAnchor(pagePacksGroup, 0, 0, 0, 0);
    }

    public void PagePackAdded(PagePack pagePack)
    {
        // Check if this is a pending added pack.
        if(pendingPackCode != string.Empty && pagePack.code == pendingPackCode)
        {
            InitializePagePackDisplay(pagePack);
        }
    }

    public void PagePackRemoved(PagePack pagePack)
    {
        if(pagePack == null || currentPagePackUIItem == null)
        {
            return;
        }

        // Removals of packs other than the one on screen are ignored.
        if (currentPagePackUIItem.pagePack == pagePack)
        {
            Logger.Log(this, "Currently active pack being removed: " + pagePack.code);

            // Check if this is an update, if so queue the update to start after this removal is done.
            if (currentPagePackUIItem.pagePack.newVersionPending)
            {
                pendingPackCode = currentPagePackUIItem.pagePack.code;
            }
            else
            {
                UIController.Instance.GoToPacksScreen(gameObject);
                pendingPackCode = string.Empty;
            }
            ClearPagesScreen();            
        }
    }

    public void ClearPagesScreen()
    {
        HidePreview();
        Utility.DestroyAllChildren(pagePacksGroup.transform);
        currentPagePackUIItem = null;
    }

    private void HidePreview()
    {
        NGUITools.SetActive(fullScreenPreviewHolderGO, false);
        currentPreviewUIItem = null;
        // Clearing this stops a PDF download that finishes after the preview is closed from
        // opening the PDF automatically.
        pdfDownloadInitiated = false;

        // Releases both load callbacks, the same handles ShowPreview requested with.
        TextureManager.Instance.ReleaseTexture(PreviewLoaded);
        TextureManager.Instance.ReleaseTexture(ColouredPreviewLoaded);
    }

    /// <summary>
    /// Fits a box of the given height/width aspect to targetWidth, shrinking it if it is too tall.
    /// Example: aspect 1.5, width 600, max 700 gives h = 900, which is over 700, so h = 700 and w =
    /// 466.7.
    /// </summary>
    private void ComputeSize(float aspect, float targetWidth, float maxHeight, out float w, out float h)
    {
        w = targetWidth;
        h = w*aspect;

        if (h>maxHeight)
        {
            h = maxHeight;
            w = h/aspect;
        }
    }

    private void PreviewLoaded(Texture2D tex)
    {
        currentPreviewTexture = tex;
        loadingPreview = false;

    }

    /// <summary>
    /// Wraps a file already on disk as a Resource. It marks itself Valid at construction, the
    /// status that ShowPreview and PageUIItem require before loading or showing a resource.
    /// </summary>
    public class ColouredPreviewResource : Resource
    {
        private string localPath = string.Empty;

        public ColouredPreviewResource(string path) : base(null)
        {
            localPath = path;
            status = Status.Valid;
        }

        public override string LocalPath
        {
            get
            {
                return localPath;
            }
        }

    }

    private void ColouredPreviewLoaded(Texture2D tex)
    {
        currentPreviewTextureColored = tex;
        loadingColouredPreview = false;
    }

    private IEnumerator ShowPreview(PageUIItem pageUIItem)
    {
        // Reset before any early exit, so a failed preview is never shown with the previous page's
        // coloured state.
        hasColoredTexture = false;

        if (pageUIItem==null)
        {
            Logger.LogError(this, "Cannot display preview for null page UI item");
            yield break;
        }

        currentPreviewUIItem = pageUIItem;

        // The PDF button is shown only when the page has a printable resource.
        NGUITools.SetActive(pdfButtonGO, currentPreviewUIItem.page.printablePage!=null);

        Logger.Log(this, "Showing preview for page " + pageUIItem.page.code);

        if (pageUIItem.page.preview.status != Resource.Status.Valid)
        {
            Logger.LogError(this, "Cannot display preview if resource is not valid");
            yield break;
        }

        loadingPreview = true;
        
        TextureManager.Instance.RequestTexture(pageUIItem.page.preview, PreviewLoaded);

        // Resumes only after PreviewLoaded has run for this request.
        yield return new WaitUntil(() => { return !loadingPreview; });

        if (currentPreviewTexture == null)
        {
            Logger.LogError(this, "No page preview texture to display");
            yield break;
        }

        // The user's last coloured capture is looked up at
        // <persistentDataPath>/pages/<code>/<code>_last.png; if that file is absent, only the
        // plain preview is shown.
        string lastCapFilePath = Application.persistentDataPath + "/pages/" + pageUIItem.page.code + "/" +
                                 pageUIItem.page.code + "_last.png";

        hasColoredTexture = File.Exists(lastCapFilePath);

        if (hasColoredTexture)
        {
            loadingColouredPreview = true;

            Resource r = new ColouredPreviewResource(lastCapFilePath);

            TextureManager.Instance.RequestTexture(r, ColouredPreviewLoaded);

            yield return new WaitUntil(() =>
            {
                return !loadingColouredPreview;
            });
        }

        NGUITools.SetActive(fullScreenPreviewTextureColored.gameObject, hasColoredTexture);

        fullScreenPreviewTexture.mainTexture = currentPreviewTexture;        
        fullScreenPreviewTexture.transform.localScale = Vector3.one;

        //Work out the aspect ratio
        float w;
        float h;

        if (hasColoredTexture)
        {
            fullScreenPreviewTextureColored.mainTexture = currentPreviewTextureColored;
            coloredAspect = (pageUIItem.page.targetHeight) / (pageUIItem.page.targetWidth);
            // The coloured image uses the page's target proportions rather than the capture file's
            // pixel size, capped at 90% of the UI width and 250 units high.
            ComputeSize(coloredAspect, UIController.Instance.UIActualWidth*0.9f, 250, out w, out h);

            fullScreenPreviewTextureColored.width = (int)w;
            fullScreenPreviewTextureColored.height = (int)h;
        }

        uncoloredAspect = ((float)currentPreviewTexture.height/(float)currentPreviewTexture.width);
        
        // The plain preview may be up to 700 units high, again at 90% of the UI width.
        ComputeSize(uncoloredAspect,UIController.Instance.UIActualWidth*0.9f,700, out w, out h);

        fullScreenPreviewTexture.width = (int)w;
        fullScreenPreviewTexture.height = (int)h;

        fullScreenPreviewPageNameLabel.text = LocalizationManager.Instance.GetLocalizedValue(pageUIItem.page.names);
        fullScreenPreviewPageDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedValue(pageUIItem.page.descriptions);
        // Reads the pack name through parentUIItem, which only the PagePackUIItem overload of
        // PageUIItem.Initialize sets.
        fullScreenPreviewPagePackLabel.text =
            LocalizationManager.Instance.GetLocalizedValue(pageUIItem.parentUIItem.pagePack.names);

        // Both elements start transparent so the tweens below fade them in from 0.
        fullScreenPreviewTexture.alpha = 0;
        fullScreenPreviewCollider.GetComponent<UISprite>().alpha = 0;

        var uncoloredTween = TweenAlpha.Begin(fullScreenPreviewTexture.gameObject, 0.25f, 1f);
        uncoloredTween.@from = 0;
        var colliderTween = TweenAlpha.Begin(fullScreenPreviewCollider.gameObject, 0.15f, 0.85f);
        colliderTween.@from = 0;

        NGUITools.SetActive(fullScreenPreviewHolderGO, true);
        
        // Every preview opens in the plain view, with any coloured capture shown as a small
        // thumbnail.
        ShowUncolored(true);

        // A full sprite until Update recalculates it from the printable page's download state.
        PDFDownloadSprite.fillAmount = 1;

        AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_PAGES, AnalyticsManager.GA_EV_PREVIEWED, pageUIItem.page.code);
    }

    private bool showingUncolored = true;

    /// <summary>
    /// Switches between two layouts. In the plain view, the coloured image shrinks to a thumbnail
    /// (20% of the UI width, at most 100 high), moves to its home position and tilts -15 degrees,
    /// and the plain preview is fully opaque. In the coloured view, it grows over the plain
    /// preview, up to the plain preview's height, tilts 2 degrees, and the plain preview dims to
    /// half alpha.
    /// </summary>
    private void ShowUncolored(bool s)
    {
        // Without a coloured texture, the plain view is forced whatever is passed.
        showingUncolored = s || !hasColoredTexture;

        if (showingUncolored)
        {
            float w, h;
            ComputeSize(coloredAspect, UIController.Instance.UIActualWidth * (0.2f), 100, out w, out h);

            TweenWidth.Begin(fullScreenPreviewTextureColored, 0.25f, (int)w);
            TweenHeight.Begin(fullScreenPreviewTextureColored, 0.25f, (int)h);

            TweenPosition.Begin(fullScreenPreviewTextureColored.gameObject, 0.2f, coloredPageHomePosition);
            TweenRotationNearest.Begin(fullScreenPreviewTextureColored.gameObject, 0.2f, Quaternion.AngleAxis(-15, new Vector3(0, 0, 1)));

            TweenAlpha.Begin(fullScreenPreviewTexture.gameObject, 0.25f, 1f);
        }
        else
        {
            float w, h;
            ComputeSize(coloredAspect, UIController.Instance.UIActualWidth*0.9f,fullScreenPreviewTexture.height, out w, out h);

            TweenWidth.Begin(fullScreenPreviewTextureColored, 0.25f, (int)w);
            TweenHeight.Begin(fullScreenPreviewTextureColored, 0.25f, (int)h);

            TweenPosition.Begin(fullScreenPreviewTextureColored.gameObject, 0.2f, fullScreenPreviewTexture.transform.localPosition);
            TweenRotationNearest.Begin(fullScreenPreviewTextureColored.gameObject, 0.2f, Quaternion.AngleAxis(2, new Vector3(0, 0, 1)));


            TweenAlpha.Begin(fullScreenPreviewTexture.gameObject, 0.25f, 0.5f);
        }

        // Keeps the tap area, which SwitchTextures listens on, in step with the resized texture.
        fullScreenPreviewTextureColored.ResizeCollider();
    }

    private void SwitchTextures()
    {        
        ShowUncolored(!showingUncolored);        
    }

    private void Update()
    {
        if (currentPreviewUIItem != null)
        {
            Resource printedPage = currentPreviewUIItem.page.printablePage;
            if (printedPage != null)
            {
                if (printedPage.status != Resource.Status.Valid)
                {
                    if (printedPage.downloading)
                    {
                        // The sprite empties as the download advances; a progress of 0.25 gives a
                        // fill of 0.75.
                        PDFDownloadSprite.fillAmount = 1-printedPage.downloadProgress;
                    }
                    else
                    {
                        PDFDownloadSprite.fillAmount = 0;
                    }
                }
                else
                {
                    PDFDownloadSprite.fillAmount = 0;
                    // Opens the PDF only once, and only if OpenPagePDF started this download while
                    // the preview was open.
                    if (pdfDownloadInitiated)
                    {
                        pdfDownloadInitiated = false;
                        OpenPagePDF();
                    }
                }
            }
        }
    }

    private void Start()
    {
        // Three pages per row, or four when the UI is wider than 700 units.
        numPagesPerRow = 3;
        if(UIController.Instance.UIActualWidth > 700.0f)
        {
            numPagesPerRow = 4;
        }

        pagePackTableWidth = pagePacksGroup.GetComponent<UIWidget>().width;

        Utility.DestroyAllChildren(pagePacksGroup.transform);

        // Tapping the darkened backdrop behind the preview closes it.
        UIEventListener.Get(fullScreenPreviewCollider.gameObject).onClick += delegate(GameObject sender)
        {
            HidePreview();
        };
        // The preview starts hidden.
        HidePreview();

        UIEventListener.Get(fullScreenPreviewTextureColored.gameObject).onClick += delegate(GameObject sender)
        {
            SwitchTextures();
        };

        UIEventListener.Get(pdfButtonGO).onClick += OpenPagePDFWithGate;

        coloredPageHomePosition = fullScreenPreviewTextureColored.transform.localPosition;
    }

    private static void ShowPDF(string path)
    {
        PlatformUtils.OpenPDF(path);
    }

    // Verify parental gate before opening the PDF
    private void OpenPagePDFWithGate(GameObject sender)
    {
        if (currentPreviewUIItem == null)
        {
            return;
        }

        // OpenPagePDF runs only if the gate reports success; a failed or dismissed gate does
        // nothing.
        UIController.Instance.ShowParentalGate(ParentalGatePanel.GatedAccessType.Printing, success =>
        {
            if (success)
            {
                OpenPagePDF();
            }
        });
    }

    // Opens the page PDF, if it has been downloaded yet - otherwise download.
    private void OpenPagePDF()
    {
        Page page = currentPreviewUIItem.page;

        if (page.printablePage == null)
        {
            return;
        }

        Logger.Log(this, "Open PDF for page: " + page.code);

        if (page.printablePage.status != Resource.Status.Valid)
        {
            // The downloading check keeps a second tap from starting another download while one is
            // in progress.
            if (!page.printablePage.downloading)
            {
                //Download the page!
                Logger.Log(this, "Need to download PDF file for: " + page.code);
                // Update watches this flag and calls OpenPagePDF again once the resource becomes
                // Valid.
                pdfDownloadInitiated = true;
                page.printablePage.DownloadIfNecessary();

                page.printablePage.OnResourceDownloadFailed += delegate(Resource res, string error)
                {
                    Logger.Log(this, "Failed downloading printable page " + res.OwnerPack.code + ":" + res.DebugDescription +
                        ":" + error);
                    // Give different error msg 
                    if (NetworkSettings.Instance.GetNetworkReachability() == NetworkReachability.NotReachable)
                    {
                        UIController.Instance.DisplayError(ErrorPanel.ErrorCauses.NoInternetConnection, error);
                    }
                    else
                    {
                        UIController.Instance.DisplayError(ErrorPanel.ErrorCauses.FailureToDownloadResource, error);
                    }
                };
            }
        }
        else
        {
            //Copy the printable page into the PDF directory
            string printPath = Path.Combine(PagePackManager.Instance.pdfDirectory, page.code + ".pdf");
            // File.Copy without the overwrite flag throws if the destination exists, so any
            // earlier copy is removed first.
            if (File.Exists(printPath))
            {
                File.Delete(printPath);
            }

            File.Copy(page.printablePage.LocalPath, printPath);

            //And finally, open the PDF
            ShowPDF(printPath);
        }
    }

    public void InitializePagePackDisplay(PagePack pagePack)
    {
        StartCoroutine(AddPagePackForDisplay(pagePack));
    }

    /// <summary>
    /// Builds the UI at once, then yields once to the end of the frame.
    /// </summary>
    IEnumerator AddPagePackForDisplay(PagePack pagePack)
    {
        SetUIForPagePack(pagePack);
        yield return new WaitForEndOfFrame();
    }

    public void BecameActive()
    {
        screenActive = true;
        // Each activation of the screen refreshes in-app purchase state.
        IAPManager.Instance.InAppPurchase.InAppPurchaseRefresh();
    }

    public void BecameInactive()
    {
        screenActive = false;
    }

    void OnLocalize()
    {
        // Replaces the [URL] placeholder with the app URL wrapped in an NGUI colour tag.
        visitLabel.text = Localization.Get("PagePacks.Visit").Replace("[URL]",
            "[00aaff]" + AppSettings.Instance.AppURLForDisplay + "[-]");
    }
}
