using UnityEngine;
using System.IO;
using System.Linq;
using Vuforia;
using System.Collections.Generic;
using System;
using Path = System.IO.Path;

public class PagePack
{
    public enum Status : int
    {
        Complete = 0,
        MissingNonEssentials = 1,   // Some of the data still needs to be downloaded before the pack is complete
        MissingEssentials = 2     // Some of the data needed to activate the dataset is missing, can't use the content
    }

    public enum DatasetLoadStatus : int
    {
        Missing = 0,
        Unloaded = 1,
        LoadError = 2,
        Loaded = 3
    }

    public enum DatasetActiveStatus : int
    {
        Active = 0,
        Inactive = 1
    }

    public enum UpdateStrategy : int
    {
        NotRequired = 0,    // We have newest version of content
        DownloadCurrent = 1,
        UpdateToLatest = 2,
        RequireAppUpdate = 3    // The entire app must be updated to use the current or latest versions
    }

    // Asset = stuff except page assets that are carried by a page pack
    public class Asset
    {
        public string platform;
        public int minAppVersion;
        public Resource bundle;
    }

    // Unique code for each pack
    public string code;

    // This pack's page pack version number
    public int version;

    // Unique ID for this revision
    public string revision;

    // Multi-language display names
    public Dictionary<string, string> names = new Dictionary<string, string>();

    // Multi-language text descriptions
    public Dictionary<string, string> descriptions = new Dictionary<string, string>();

    // Current status of the pack
    private Status _status = Status.MissingEssentials;

    // Time download started, used to calculate the total download time
    private float packDownloadStartTime;

    // Total time it took the entire pack to download
    private float packDownloadTotalTime;

    // User-friendly display name
    public string name;

    // Extended description
    public string description;

    // The name of the company that owns the pack
    public string companyName;

    // Did a download of one of the pack's resources fail?
    public bool downloadError = false;

    // IAP code
    public string iapCode;
    public ColARInAppPurchase.Product iapProduct { get; private set; }

    // The original node that defined this pack in the catalog data
    public Catalog.PagePackNode PagePackNode { get; private set; }

    // All of the resources, which are the things we have to download and need to know about
    public List<Resource> resources = new List<Resource>();

    // The zip file that contains the tracking data
    public Resource trackingZip;

    public string vuforiaXmlPath;
    public string vuforiaDatPath;

    // The resource for the pack thumbnail
    public Resource thumbnail;

    // The pages in this pack, with no duplicates
    public List<Page> pages;

    // The resource for the pack asset bundle, which carries the markers and 3D content
    public Asset asset;

    // The game object loaded from the pack's asset bundle
    public GameObject pagePackGO;

    public delegate void LatestPagePackChangeHandler(PagePack pagePack);
    public event LatestPagePackChangeHandler OnLatestPagePackChanged;

    // The current update strategy, might be changed by external events
    private UpdateStrategy _currentUpdateStrategy;

    // NEW PAGE PACK IS READY
    // Do we need to actually install a new version?
    public bool installNewVersion = false;

    // A newer version of PP exists, should be displayed
    public bool newVersionPending = false;

    // How long to wait before giving the option to update again
    public float skipUpdatePromptTime = 0;

    // Is this the page pack in manifest format, stored locally in a cache folder
    public bool fromLocalCache = false;

    private PagePack latestPagePack;
    private DataSet dataSet;

    private PagePack()
    {
    }

    /// <summary>
    /// A bypass from the IAPManager overrides the catalogue; otherwise an empty or null IAP code
    /// means the pack is free.
    /// </summary>
    public bool requiresIAP
    {
        get
        {
            if (IAPManager.Instance.BypassPurchaseForPack(this))
            {
                return false;
            }
            return !string.IsNullOrEmpty(iapCode);
        }
    }

    // When a newer version of this page pack becomes available, this is it
    public PagePack LatestPagePack
    {
        get
        {
            return latestPagePack;
        }

        // Assigning a newer pack (or null) re-decides the strategy before notifying listeners.
        set
        {
            latestPagePack = value;
            DecideUpdateStrategy();
            if (OnLatestPagePackChanged != null)
            {
                OnLatestPagePackChanged(this);
            }
        }
    }

    public bool InitiallyHidden { get; set; }
    public bool HasBeenViewed
    {
        get
        {
            bool viewed = PlayerPrefs.GetInt("PackViewed_" + code, 0) == 1;
            Logger.Log(this, "Pack " + code + " viewed: " + viewed);
            return viewed;
        }
        set
        {
            PlayerPrefs.SetInt("PackViewed_" + code, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public bool ShowInUI
    {
        get
        {
            if (InitiallyHidden)
            {
                return HasBeenViewed;
            }
            else
            {
                return true;
            }
        }
    }

    public DatasetLoadStatus DataSetLoadStatus { get; private set; }

    public DatasetActiveStatus DataSetActiveStatus { get; private set; }

    public DataSet DataSet
    {
        get
        {
            return this.dataSet;
        }
    }

    public delegate void StatusChangeHandler(PagePack pagePack);
    public event StatusChangeHandler OnStatusChanged;
    public event StatusChangeHandler OnUpdateStrategyChanged;

    // This pack's current status
    public Status status
    {
        get
        {
            return this._status;
        }
        // Setting status always recomputes the update strategy, but raises OnStatusChanged only
        // when the value actually changes.
        set
        {
            bool needToTriggerStatusChange = this._status != value;

            this._status = value;

            // The strategy is decided before listeners hear of the status change, so handlers see
            // a consistent strategy.
            DecideUpdateStrategy();

            // Trigger status change event after updating variables
            if (needToTriggerStatusChange && OnStatusChanged != null)
            {
                OnStatusChanged(this);
            }
        }
    }

    public UpdateStrategy currentUpdateStrategy
    {
        get
        {
            return this._currentUpdateStrategy;
        }

        // Only a real change raises OnUpdateStrategyChanged; assigning the same value is silent.
        set
        {
            if (this._currentUpdateStrategy != value)
            {
                this._currentUpdateStrategy = value;

                if (OnUpdateStrategyChanged != null)
                {
                    OnUpdateStrategyChanged(this);
                }
            }
        }
    }

    /// <summary>
    /// App-update need outranks everything; otherwise a known newer pack means UpdateToLatest, and
    /// without one only a missing essential triggers DownloadCurrent.
    /// </summary>
    private void DecideUpdateStrategy()
    {
        if (PagePackManager.Instance.RequiresAppUpdate(this))
        {
            currentUpdateStrategy = UpdateStrategy.RequireAppUpdate;
        }
        else
        {
            if (this.LatestPagePack == null)
            {
                if (this.status == Status.Complete || this.status == Status.MissingNonEssentials)
                {
                    // We have newest version and all of the assets
                    currentUpdateStrategy = UpdateStrategy.NotRequired;
                }
                else
                {
                    currentUpdateStrategy = UpdateStrategy.DownloadCurrent;
                }
            }
            else
            {
                currentUpdateStrategy = UpdateStrategy.UpdateToLatest;
            }
        }
    }

    // The directory where the files from this pagepack are stored locally
    public string PagePackLocalDirectory
    {
        get
        {
            return Path.Combine(PagePackManager.Instance.dlcDirectory, this.code);
        }
    }

    public event Resource.ResourceEventHandler OnResourceStatusChanged;

    ~PagePack()
    {

    }

    private bool LoadFromPagePackNode(Catalog.PagePackNode ppn, bool ignoreAcceptedVersions)
    {
        DataSetLoadStatus = DatasetLoadStatus.Missing;
        DataSetActiveStatus = DatasetActiveStatus.Inactive;
        this.currentUpdateStrategy = UpdateStrategy.NotRequired;

        this.PagePackNode = ppn;
        this.code = ppn.PagePackCode;
        this.version = ppn.VersionNumber;
        this.revision = ppn.Revision;

        this.InitiallyHidden = ppn.IsHidden;

        foreach (Catalog.TextLangNode text in ppn.Names)
        {
            string lang = text.Lang;
            if (lang == null)
            {
                lang = "default";
            }
            // Dictionary.Add throws on a repeated language, so two names for the same language (or
            // two untagged ones) abort loading the pack.
            names.Add(lang, text.Text);
        }
        // Throws KeyNotFoundException if the catalogue gives no name without a language; a null
        // Lang is stored under "default", so exactly one untagged name is required.
        this.name = names["default"];

        foreach (Catalog.TextLangNode text in ppn.Descriptions)
        {
            string lang = text.Lang;
            if (lang == null)
            {
                lang = "default";
            }
            this.descriptions.Add(lang, text.Text);
        }
        this.description = this.descriptions["default"];

        this.companyName = ppn.CompanyName;

        iapCode = ppn.InAppPurchaseCode;
        // The product is only looked up when a purchase service exists; otherwise iapProduct stays
        // null and Unlocked reports the pack as locked.
        if (requiresIAP && IAPManager.Instance.InAppPurchase != null)
        {
            iapProduct = IAPManager.Instance.InAppPurchase.GetOrAddProduct(iapCode);
        }
        else
        {
            iapProduct = null;
        }

        // Make sure we have a local cache directory for the pagepack
        Directory.CreateDirectory(this.PagePackLocalDirectory);

        trackingZip = MakeResource(
            ppn.TrackingZip.Guid,
            ppn.TrackingZip.Hash,
            "Pack " + ppn.PagePackCode + " Tracking Zip",
            ppn.TrackingZip.Size,
            Resource.DownloadBehaviour.AlwaysDownload,
            8
            );

        thumbnail = MakeResource(
            ppn.Thumbnail.Guid,
            ppn.Thumbnail.Hash,
            "Pack " + ppn.PagePackCode + " Thumbnail",
            ppn.Thumbnail.Size,
            Resource.DownloadBehaviour.AlwaysDownload,
            2
            );

        this.pages = new List<Page>();
        foreach (Catalog.PageNode pageNode in ppn.Pages)
        {
            Page newPage = new Page();
            newPage.ownerPack = this;
            newPage.code = pageNode.PageCode;
            newPage.orderWithinPack = ppn.Pages.IndexOf(pageNode);
            foreach (Catalog.TextLangNode text in pageNode.Names)
            {
                string lang = text.Lang;
                if (lang == null)
                {
                    lang = "default";
                }
                newPage.names.Add(lang, text.Text);
            }
            newPage.name = newPage.names["default"];

            foreach (Catalog.TextLangNode text in pageNode.Descriptions)
            {
                string lang = text.Lang;
                if (lang == null)
                {
                    lang = "default";
                }
                newPage.descriptions.Add(lang, text.Text);
            }
            newPage.description = newPage.descriptions["default"];

            newPage.thumbnail = MakeResource(pageNode.Thumbnail.Guid, pageNode.Thumbnail.Hash, "Page " + newPage.name + " Thumbnail", pageNode.Thumbnail.Size, Resource.DownloadBehaviour.AlwaysDownload, 5);

            newPage.preview = MakeResource(pageNode.Preview.Guid, pageNode.Preview.Hash, "Page " + newPage.name + " Preview", pageNode.Preview.Size, Resource.DownloadBehaviour.AlwaysDownload, 0);    // Shouldn't really need to do this before the pack is complete, but we want to sort the actual download priority in PagePackmanager

            if (pageNode.PrintablePage != null)
            {
                newPage.printablePage = MakeResource(pageNode.PrintablePage.Guid, pageNode.PrintablePage.Hash, "Page " + newPage.name + " Printable Page", pageNode.PrintablePage.Size, Resource.DownloadBehaviour.DownloadOnDemand, 0);   // Same thing
            }
            else
            {
                newPage.printablePage = null;
            }

            pages.Add(newPage);
        }

        // Find the bundle that we need
        Catalog.AssetNode correctAsset = null;
        // Starts at int.MaxValue so the first matching asset always lowers it; if no asset matches
        // the platform at all, asset.minAppVersion stays int.MaxValue.
        int minimumAssetBundleVersion = int.MaxValue;

        foreach (Catalog.AssetNode a in ppn.Assets)
        {
            if (a.PlatformCode == AppSettings.Instance.CurrentDLCPlatform)
            {
                // Tracks the lowest minimum app version across every asset for this platform,
                // accepted or not, so a missing bundle can still report what the pack needs.
                if (a.MinAppVersion < minimumAssetBundleVersion)
                {
                    minimumAssetBundleVersion = a.MinAppVersion;
                }

                // With ignoreAcceptedVersions set, any bundle for the platform qualifies, so the
                // highest MinAppVersion present is chosen even if this app can't accept it.
                if (ignoreAcceptedVersions || AppSettings.Instance.AcceptedDLCVersions.Contains(a.MinAppVersion))
                {
                    if (correctAsset == null)
                    {
                        correctAsset = a;
                    }
                    else
                    {
                        // We always want the highest acceptable version
                        if (correctAsset.MinAppVersion < a.MinAppVersion)
                        {
                            correctAsset = a;
                        }
                    }
                }
            }
        }

        asset = new Asset();

        if (correctAsset == null)
        {
            asset.platform = AppSettings.Instance.CurrentDLCPlatform;
            asset.minAppVersion = minimumAssetBundleVersion;
            asset.bundle = null; // No acceptable asset bundle for this platform

            string versions = string.Join(", ", AppSettings.Instance.AcceptedDLCVersions.Select(i => i.ToString()).ToArray());
            Logger.LogWarning(this, "No asset bundle for page pack " + this.code + " on platform " + AppSettings.Instance.CurrentDLCPlatform + " with acceptable version " + versions);
        }
        else
        {
            asset.platform = correctAsset.PlatformCode;
            asset.minAppVersion = correctAsset.MinAppVersion;
            asset.bundle = MakeResource(
                correctAsset.Bundle.Guid,
                correctAsset.Bundle.Hash,
                "Pack " + ppn.PagePackCode + " Asset Bundle",
                correctAsset.Bundle.Size,
                Resource.DownloadBehaviour.DownloadOnDemand,    // Even though we need it before the page pack is complete, we want to download it after other essential files so that we can show the user an accurate percentage in the loading panel
                10
                );

            Logger.Log(this, "Asset bundle for " + this.code + ": " + this.asset.bundle.guid);
        }

        // Handlers must be attached after every resource is created, since AttachResourceHandlers
        // only walks the resources list as it stands now.
        this.AttachResourceHandlers();
        // Resources are checked before the pack status is computed so CheckPagePack sees their
        // real local state rather than defaults.
        this.CheckResources();
        this.CheckPagePack();

        return true;
    }

    public static PagePack FromCatalogNode(Catalog.PagePackNode ppn, bool ignoreAcceptedVersions)
    {
        PagePack pp = new PagePack();
        if (pp.LoadFromPagePackNode(ppn, ignoreAcceptedVersions))
        {
            return pp;
        }
        else
        {
            return null;
        }
    }

    // Whether access to this pack's assets is possible
    public bool Unlocked
    {
        // Test unlock and per-pack unlock lists are checked before any purchase state.
        get
        {
            if (AppSettings.Instance.allPagePacksUnlockedForTesting)
            {
                return true;
            }
            if (AppSettings.Instance.individualPagePacksUnlocked.Contains(code))
            {
                return true;
            }
            if (requiresIAP)
            {
                if (iapProduct == null)
                {
                    Logger.LogError(this, "Page pack " + code + " requires IAP but no associated product found");
                    return false;
                }
                return iapProduct.purchased;
            }
            else
            {
                return true;
            }
        }
    }

    public Resource MakeResource()
    {
        Resource r = new Resource(this);
        resources.Add(r);
        r.OnStatusChanged += this.OnResourceStatusChangedEvent;
        return r;
    }

    public Resource MakeResource(System.Guid guid, string hash, string description, int size, Resource.DownloadBehaviour b, int pr)
    {
        Resource r = MakeResource();
        r.guid = guid;
        r.hash = hash;
        r.description = description;
        r.size = size;
        r.downloadBehaviour = b;
        r.downloadPriority = pr;
        return r;
    }

    public Page GetPage(string pageCode)
    {
        // Page codes are matched without regard to case; pageCode must not be null.
        return this.pages.FirstOrDefault(p => p.code.ToLower() == pageCode.ToLower());
    }

    // Observe the resources and trigger events on the pack itself when things happen
    private void AttachResourceHandlers()
    {
        if (this.asset.bundle != null)
        {
            this.asset.bundle.OnResourceDownloaded += (r) =>
            {
                Logger.Log(this, "Asset bundle downloaded for " + r.OwnerPack.code);
                AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_PACK, AnalyticsManager.GA_EV_PACKDL, r.OwnerPack.code, (long)Mathf.RoundToInt(r.downloadTime));

            };
        }

        foreach (Resource r in this.resources)
        {
            r.OnResourceDownloadFailed += (res, error) =>
            {
                Logger.LogError(this, "Failed downloading asset " + res.OwnerPack.code + ":" + res.DebugDescription + ":" + error);
                downloadError = true;

                // We only show dialog about a resource failing to download for required resources, or the asset bundle
                if (r.downloadBehaviour == Resource.DownloadBehaviour.DownloadOnAppLoad || r == this.asset.bundle)
                {
                    // If this is the current target we are updating
                    var page = UIController.Instance.updatePanel.currentPage;
                    // When the update panel is already showing this pack, or the pack this one
                    // replaces, the panel text is refreshed instead of opening an error over it.
                    if (!UIController.Instance.UpdatePanelVisible || page == null || (page.page.ownerPack != this && page.page.ownerPack.latestPagePack != this))
                    {

                        if (NetworkSettings.Instance.GetNetworkReachability() == NetworkReachability.NotReachable)
                            UIController.Instance.DisplayError(ErrorPanel.ErrorCauses.NoInternetConnection, error);
                        else
                        {
                            UIController.Instance.DisplayError(ErrorPanel.ErrorCauses.FailureToDownloadResource, error);
                        }
                    }
                    else
                    {
                        UIController.Instance.updatePanel.UpdateText();
                    }
                }
            };
        }
    }

    // Unclaims the resources our pack had claimed
    public void FreeResources()
    {
        Logger.Log(this, "Freeing resources for page pack: " + this.code);

        foreach (Page p in pages)
        {
            Logger.Log(this, "Freeing resources for page: " + p.code + " of pack: " + this.code);

            if (p.pageGO != null)
            {
                ColARPage cp = p.pageGO.GetComponent<ColARPage>();
                if (cp != null)
                {
                    cp.Forget();
                    cp.Deregister();
                    UnityEngine.Object.Destroy(cp);
                }

                ColARMultiPage cmp = p.pageGO.GetComponent<ColARMultiPage>();
                if (cmp != null)
                {
                    cmp.Forget();
                    cmp.Deregister();
                    UnityEngine.Object.Destroy(cmp);
                }
            }
        }

        UnloadDataset();
    }

    // We trigger this anytime one of the pack resources has a status change event
    private void OnResourceStatusChangedEvent(Resource r)
    {
        if (OnResourceStatusChanged != null)
        {
            OnResourceStatusChanged(r);
        }

        CheckPagePack();
    }

    // We call this to ensure pack status is in sync with its individual resources
    // Technically we will update the pack status anytime one of the resources has a state change event
    private void CheckPagePack()
    {
        Status updatedPackStatus = Status.Complete;

        foreach (Resource r in this.resources)
        {
            if (r.status != Resource.Status.Valid)
            {
                // If this resource is required right now, we can't use the pack
                if (r.downloadBehaviour == Resource.DownloadBehaviour.DownloadOnAppLoad || this.asset.bundle == r)
                {
                    // Any invalid resource that is loaded with the app, or the asset bundle, makes
                    // the pack unusable, so the scan stops and the status is forced without the
                    // newer-version install step below.
                    this.status = Status.MissingEssentials;
                    return;
                }
                else
                {
                    updatedPackStatus = Status.MissingNonEssentials;
                }
            }
        }

        // Use newer PP if it exists
        if (installNewVersion)
        {
            if (updatedPackStatus == Status.Complete || updatedPackStatus == Status.MissingNonEssentials)
            {
                installNewVersion = false;
                PagePackManager.Instance.InstallPagePack(this);
            }
        }

        // Otherwise figure out if we are OK
        if (updatedPackStatus != Status.Complete)
        {
            this.status = updatedPackStatus;
        }
        else
        {
            // The download time and database save happen only on the transition into Complete, not
            // on every check while already complete.
            if (this.status != Status.Complete)
            {
                // If DownloadRemainingData never ran, packDownloadStartTime is 0 and this measures
                // from app start.
                this.packDownloadTotalTime = Time.realtimeSinceStartup - this.packDownloadStartTime;

                this.status = Status.Complete;

                Logger.Log(this, "Page pack just become complete [" + this.code + "]");

                PagePackManager.Instance.SaveResourcesDatabase();
            }
        }
    }

    /// <summary>
    /// Fetches only resources marked to load with the app; none of the resources this class creates
    /// use that behaviour.
    /// </summary>
    public void DownloadPreliminaryData()
    {
        // Prioritize downloading tracking data zip
        foreach (Resource r in this.resources)
        {
            if (r.downloadBehaviour == Resource.DownloadBehaviour.DownloadOnAppLoad)
            {
                r.DownloadIfNecessary();
            }
        }
    }

    /// <summary>
    /// Records the start time used for the total download time.
    /// </summary>
    public void DownloadRemainingData()
    {
        this.packDownloadStartTime = Time.realtimeSinceStartup;

        // Tracking zip for sure
        DownloadPreliminaryData();

        // Everything else
        foreach (Resource r in resources)
        {
            if (r.downloadBehaviour == Resource.DownloadBehaviour.DownloadOnDemand)
            {
                r.DownloadIfNecessary();
            }
        }
    }

    public bool IsDownloadingOnDemandData()
    {
        foreach (Resource r in this.resources)
        {
            if (r.downloadBehaviour == Resource.DownloadBehaviour.DownloadOnDemand && r.downloading)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsDownloadingRequiredData()
    {
        foreach (Resource r in this.resources)
        {
            if (r.downloadBehaviour == Resource.DownloadBehaviour.DownloadOnAppLoad && r.downloading)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// With ignoreValidLocalFiles false every resource counts; with true only those not yet valid,
    /// giving the size still to fetch.
    /// </summary>
    public int PagePackPayload(bool ignoreValidLocalFiles)
    {
        int totalSize = 0;
        foreach (Resource r in this.resources)
        {
            if (r.status != Resource.Status.Valid || !ignoreValidLocalFiles)
            {
                totalSize += r.size;
            }
        }

        return totalSize;
    }

    // Check to see if any resources > status is incomplete
    public bool RequiresDataDownload()
    {
        foreach (Resource r in this.resources)
        {
            if (r.status != Resource.Status.Valid)
            {
                return true;
            }
        }
        return false;
    }

    public bool RequiresRequiredDataDownload()
    {
        foreach (Resource r in this.resources)
        {
            if (r.downloadBehaviour == Resource.DownloadBehaviour.DownloadOnAppLoad)
            {
                if (r.status != Resource.Status.Valid)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool RequiresOnDemandDataDownload()
    {
        foreach (Resource r in this.resources)
        {
            if (r.downloadBehaviour == Resource.DownloadBehaviour.DownloadOnDemand)
            {
                if (r.status != Resource.Status.Valid)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool AssetBundleReady()
    {
        if (this.asset.bundle == null)
        {
            return false;
        }
        return this.asset.bundle.status == Resource.Status.Valid;
    }

    public int TotalDataDownloadSize()
    {
        int totalSize = 0;
        foreach (Resource r in this.resources)
        {
            totalSize += r.size;
        }
        return totalSize;
    }

    public int CompletetedDataDownloadSize()
    {
        int completeSize = 0;
        foreach (Resource r in this.resources)
        {
            if (r.status == Resource.Status.Valid)
            {
                completeSize += r.size;
            }
        }
        return completeSize;
    }

    // Size of stuff that is currently between 0 and 100% downloaded
    public int InProgressDownloadSize()
    {
        int progressSize = 0;
        foreach (Resource r in this.resources)
        {
            progressSize += r.DownloadedBytes;
        }
        return progressSize;
    }

    public float DataDownloadProgress()
    {
        // Returns NaN when the pack has no resources or all sizes are zero.
        return ((float)this.InProgressDownloadSize() / (float)this.TotalDataDownloadSize());
    }

    public void CheckResources()
    {
        foreach (Resource r in this.resources)
        {
            r.Check();
        }
    }

    // Begin downloading all of the resources (or rather, the ones missing or otherwise not ready)
    public void DownloadResources()
    {
        foreach (Resource r in this.resources)
        {
            r.Download();
        }
    }

    /// <summary>
    /// Unzipping happens only when verification finds the dataset missing, then verification runs
    /// again to pick up the extracted files.
    /// </summary>
    public void PrepareTrackingData()
    {
        this.VerifyDataSet();

        // Unzip and re-verify data set
        if (this.DataSetLoadStatus == DatasetLoadStatus.Missing)
        {
            this.UnzipTrackingData();
            this.VerifyDataSet();
        }
    }

    private void UnzipTrackingData()
    {
        if (this.trackingZip.status != Resource.Status.Valid)
        {
            Logger.LogError(this, "Cannot unzip tracking data as resource is not yet valid");
            return;
        }
        string zipPath = this.trackingZip.LocalPath;

        List<string> entryNames = ZipUtils.ListEntries(zipPath);
        // Takes the first entry ending in .xml or .dat, ignoring case; if none exists the name is
        // null and Path.Combine throws.
        string xmlFilename = entryNames.Find(a => a.ToLower().EndsWith(".xml"));
        string datFilename = entryNames.Find(a => a.ToLower().EndsWith(".dat"));

        // Where to unzip the archive
        string unzipPath = zipPath + "_unzipped";

        // Store the locations of the unzipped files
        this.vuforiaXmlPath = Path.Combine(unzipPath, xmlFilename);
        this.vuforiaDatPath = Path.Combine(unzipPath, datFilename);

        // Extraction is skipped when both files are already on disk, so repeated preparation does
        // no unzipping.
        if (!(File.Exists(this.vuforiaXmlPath) && File.Exists(this.vuforiaDatPath)))
        {
            ZipUtils.UnzipFile(zipPath, unzipPath);
        }
    }

    private void VerifyDataSet()
    {
        if (string.IsNullOrEmpty(this.vuforiaXmlPath))
        {
            Logger.Log(this, "Dataset filename not yet set on pack: " + this.code);
            DataSetLoadStatus = DatasetLoadStatus.Missing;
            return;
        }

        Logger.Log(this, "Verifying dataset: " + vuforiaXmlPath);

        // A loaded dataset is left as Loaded without checking the files again.
        if (DataSetLoadStatus == DatasetLoadStatus.Loaded)
        {
            return;
        }

        // Verify actual file that vuforia uses
        if (!DataSet.Exists(this.vuforiaXmlPath, VuforiaUnity.StorageType.STORAGE_ABSOLUTE))
        {
            Logger.Log(this, "Dataset " + this.vuforiaXmlPath + " does not exist. Page pack: " + this.code);
            DataSetLoadStatus = DatasetLoadStatus.Missing;
            return;
        }

        Logger.Log(this, "Dataset " + this.vuforiaXmlPath + " exists, not yet loaded. Page pack: " + this.code);
        DataSetLoadStatus = DatasetLoadStatus.Unloaded;
    }

    /// <summary>
    /// Requires LoadDataSet to have succeeded first; activating twice is refused.
    /// </summary>
    public bool ActivateDataSet()
    {
        if (DataSetActiveStatus == DatasetActiveStatus.Active)
        {
            Logger.LogError(this, "Dataset is already activated for page pack " + this.code);
            return false;
        }

        if (DataSetLoadStatus != DatasetLoadStatus.Loaded)
        {
            Logger.LogError(this, "Cannot activate dataset if it is not loaded. Page pack: " + this.code);
            return false;
        }

        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        tracker.ActivateDataSet(dataSet);

        DataSetActiveStatus = DatasetActiveStatus.Active;

        return true;
    }

    // Load the dataset into vuforia memory space, but it won't by active yet
    public bool LoadDataSet()
    {
        if (DataSetLoadStatus == DatasetLoadStatus.Missing)
        {
            Logger.LogError(this, "Cannot load dataset as files are missing");
            return false;
        }

        if (DataSetLoadStatus == DatasetLoadStatus.Loaded)
        {
            Logger.LogError(this, "Cannot load dataset as it is already loaded");
            return false;
        }

        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        if (tracker == null)
        {
            Logger.LogError(this, "Could not get image tracker reference");
            return false;
        }

        // A new dataset is created on each successful call; a failed load leaves the status
        // LoadError, which allows retrying.
        dataSet = tracker.CreateDataSet();
        if (!dataSet.Load(this.vuforiaXmlPath, VuforiaUnity.StorageType.STORAGE_ABSOLUTE))
        {
            Logger.LogError(this, "Failed to load data set " + this.vuforiaXmlPath);
            DataSetLoadStatus = DatasetLoadStatus.LoadError;
            return false;
        }

        Logger.Log(this, "Dataset loaded : " + this.code);
        DataSetLoadStatus = DatasetLoadStatus.Loaded;

        this.CheckPagePack();

        return true;
    }

    // Deactivate the current dataset and destroy it in the tracker
    public bool DeactivateDataSet()
    {
        // Refuses unless active, so UnloadDataset on a loaded but never activated dataset does not
        // destroy it.
        if (DataSetActiveStatus != DatasetActiveStatus.Active)
        {
            Logger.LogError(this, "Cannot deactivate dataset as it is not activated, Page pack: " + this.code);
            return false;
        }

        StateManager sm = TrackerManager.Instance.GetStateManager();

        // Destroy the behaviours of all trackables in the dataset
        List<Trackable> trackables = new List<Trackable>(dataSet.GetTrackables());
        foreach (Trackable trackable in trackables)
        {
            sm.DestroyTrackableBehavioursForTrackable(trackable, true);
        }

        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        if (tracker.DeactivateDataSet(dataSet))
        {
            Logger.Log(this, "Deactivate dataset for page pack: " + code);
        }
        else
        {
            Logger.LogError(this, "Could not deactivate page pack: " + this.code);
        }

        // The status becomes Inactive and the dataset is destroyed even if the tracker refused to
        // deactivate it.
        DataSetActiveStatus = DatasetActiveStatus.Inactive;
        tracker.DestroyDataSet(dataSet, false);

        return true;
    }

    // Destroy the dataset in memory - don't do this unless we dont plan to use it again
    public bool UnloadDataset()
    {
        if (DataSetLoadStatus != DatasetLoadStatus.Loaded)
        {
            Logger.LogWarning(this, "Cannot unload dataset as it is not already loaded. Page pack: " + this.code);
            return false;
        }

        Logger.Log(this, "Deactivating dataset for page pack: " + this.code);
        this.DeactivateDataSet();

        UnityEngine.Object.Destroy(pagePackGO);
        return true;
    }

    // We have the GUI controller handle IAP stuff; just trigger it from here

    public bool Purchase()
    {
        if (!requiresIAP)
        {
            Logger.Log(this, "Page pack " + code + " does not require IAP");
            return true;
        }

        // iapProduct is dereferenced without a null check, so this needs a purchase service that
        // was present when the pack loaded.
        if (iapProduct.purchased)
        {
            Logger.LogError(this, "Attempting to buy already purchased product: " + iapProduct.productIdentifier);
            return false;
        }

        Logger.Log(this, "Purchasing product: " + iapProduct.productIdentifier);
        IAPManager.Instance.InAppPurchase.PurchaseProduct(iapProduct.productIdentifier);
        return true;
    }

    // Download the required content for the pack if we need to
    public void DoUpdateStrategy()
    {
        this.downloadError = false;

        if (this.currentUpdateStrategy == UpdateStrategy.DownloadCurrent ||
            this.currentUpdateStrategy == UpdateStrategy.UpdateToLatest)
        {

            // Given priority to this pack, since other packs might already be in queue

            foreach (Resource r in this.resources)
            {
                // Every resource of this pack is raised to priority 10, matching the asset bundle,
                // then the queue is reordered so this pack goes ahead of others already waiting.
                r.downloadPriority = 10;
            }

            PagePackManager.Instance.ReorderPendingDownloads();

            if (this.currentUpdateStrategy == UpdateStrategy.DownloadCurrent)
            {
                this.DownloadCurrent();
            }
            else
            {
                this.UpdateToLatestAndDownload();
            }
        }

        // Runs for every strategy so the pack status reflects any resources already valid.
        this.CheckPagePack();
    }

    public void DownloadCurrent()
    {
        Logger.Log(this, "Downloading current content for pack " + this.code);

        PagePackManager.Instance.DownloadPagePack(this);
    }

    private void UpdateToLatestAndDownload()
    {
        if (this.LatestPagePack == null)
        {
            Logger.LogError(this, "Cannot update to latest version of page pack. There is no newer version");
            return;
        }

        Logger.Log(this, "Updating pack " + this.code + " from revision " + this.revision + " to " + LatestPagePack.revision);
        AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_PACK, AnalyticsManager.GA_EV_PACKUP, this.code, 0);

        // The newer pack installs itself once its essentials arrive, via the installNewVersion
        // check in CheckPagePack.
        this.LatestPagePack.installNewVersion = true;
        this.LatestPagePack.DoUpdateStrategy();
    }
}
