/*
 * Keeps the app's downloadable page packs in step with a server catalog, with on-disk copies and
 * with Vuforia tracking. Packs come from two sources: LoadLocalPagePacks reads each pack's saved
 * XML under the DLC directory, and LoadPagePacksFromCatalog applies a downloaded catalog. Both go
 * through InstallPagePack, which puts the pack in pagePacks and the UI, saves its XML and queues
 * its tracking load. Resource downloads are held in a pending list until every local pack has
 * loaded its tracking, then run at most five at a time. A looping coroutine loads tracking one
 * pack at a time, stopping the object tracker while any pack is loading.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;

using Vuforia;

/// <summary>
/// Implements the download listener so the same callbacks receive both the catalog download and
/// every resource download it starts; OnDownloadSuccess and OnDownloadFailure tell them apart by
/// reference.
/// </summary>
public class PagePackManager : MonoBehaviour, Download.DownloadListener
{
  /// <summary>
  /// Filled lazily by the Instance getter.
  /// </summary>
  private static PagePackManager instance = null;
  public List<PagePack> pagePacks = new List<PagePack>();

  public string dlcDirectory { get; private set; }
  public string pdfDirectory { get; private set; }
  public string pageTextureDirectory { get; private set; }

  public readonly string PagePackXMLFileName = "pagepack.xml";

  public UILabel downloadSpeedLabel;


  // Page Pack XML file path
  private string xmlFilePath;

  /// <summary>
  /// Set by InstallPagePack and cleared in LateUpdate, so several installs in one frame cause a
  /// single in-app purchase refresh.
  /// </summary>
  private bool pagePackRecentlyInstalled = false;

  public static PagePackManager Instance
  {
    get
    {
      // On first access the scene's manager is found and initialized here; Initialize is guarded,
      // so the later Awake call on the same object does not redo it.
      if (instance == null)
      {
        instance = FindObjectOfType<PagePackManager>();
        instance.Initialize();
      }

      return instance;
    }
  }

  private string resourcesXml;

  private bool initialized;

  public void ResetPagePackViews()
  {
    foreach (PagePack p in pagePacks)
    {
      p.HasBeenViewed = false;
    }
  }

  /// <summary>
  /// Creates the DLC, PDF and pages directories under persistentDataPath, marks each as excluded
  /// from backup, and loads the encrypted resource database. The initialized flag makes it safe to
  /// reach from both the Instance getter and Awake.
  /// </summary>
  private void Initialize()
  {
    if(initialized)
      return;

    dlcDirectory = Path.Combine(Application.persistentDataPath, "DLC");
    Directory.CreateDirectory(dlcDirectory);
    FileUtils.ConfigureFileForNoBackup(dlcDirectory);

    pdfDirectory = Path.Combine(Application.persistentDataPath, "PDF");
    Directory.CreateDirectory(pdfDirectory);
    FileUtils.ConfigureFileForNoBackup(pdfDirectory);
    
    pageTextureDirectory = Path.Combine(Application.persistentDataPath, "pages");
    Directory.CreateDirectory(pageTextureDirectory);
    FileUtils.ConfigureFileForNoBackup(pageTextureDirectory);

    // Final location of the applied catalog; a downloaded catalog is first written to a
    // timestamped sibling and moved here only after it parses.
    xmlFilePath = Path.Combine(dlcDirectory, "catalog.xml");

    resourcesXml = Path.Combine(dlcDirectory, "resources.xml");

    string xml = CryptUtils.LoadEncryptedString(resourcesXml);
    resourceDatabase = ResourceDatabase.LoadResourceDatabase(xml);
    
    initialized = true;
  }

  private void Awake()
  {
    Initialize();

    // Local-pack bookkeeping is reset before the tracking queue processor starts, because
    // InstallPagePack and LoadPagePackTrackingCo both read QueuedLocalPagePacks.
    QueuedLocalPagePacks = new List<PagePack>();
    ProcessedLocalPagePacks = false;
    TotalLocalPagePacks = 0;

    // This coroutine runs for the manager's lifetime and drains pagePackTrackingLoadQueue.
    StartCoroutine(LoadPagePackingTrackingQueueProcessor());
  }

  /// <summary>
  /// Once assigned it is not set back to null in this class, so RetrieveCatalog starts a catalog
  /// download only on its first effective call.
  /// </summary>
  private Download CatalogDownload;

  /// <summary>
  /// This function retrieves the catalog XML file to see the available Page Packs
  /// </summary>
  public void RetrieveCatalog()
  {
    if (CatalogDownload == null)
    {
      // When DLC is off nothing is downloaded and OnCatalogRetrieved is not raised.
      if (AppSettings.Instance.UseDLC)
      {
        switch (AppSettings.Instance.downloadMode)
        {
        case AppSettings.DownloadMode.WWW:
          CatalogDownload = gameObject.AddComponent<DownloadWWW>();
          break;

        case AppSettings.DownloadMode.WebClient:
          CatalogDownload = gameObject.AddComponent<DownloadWebClient>();
          break;

        case AppSettings.DownloadMode.UnityWebRequest:
          CatalogDownload = gameObject.AddComponent<DownloadUnityWebRequest>();
          break;
        }

        // The path is catalog.xml_ followed by the current tick count, so the download never
        // overwrites the catalog in use; LoadPagePacksFromCatalog moves it into place after a
        // successful parse.
        string catalogPath = xmlFilePath + "_" + DateTime.Now.Ticks;

        CatalogDownload.ConfigureDownload(AppSettings.Instance.GetCatalogURLs(), new CatalogResource(catalogPath), AppSettings.Instance.encryptCatalog, true);
        CatalogDownload.AddListener(this);
        CatalogDownload.StartDownload();
      }
    }
  }
  
  /// <summary>
  /// Resource wrapper for the catalog file: a fixed local path, a download priority of 10 and a
  /// size of zero.
  /// </summary>
  public class CatalogResource : Resource
  {
    private string xmlFilePath = null;

    public CatalogResource(string xmlPath)
    {
      xmlFilePath = xmlPath;

      downloadPriority = 10;
      size = 0;
    }

    public override string LocalPath
    {
      get
      {
        return xmlFilePath;
      }
    }

    public override string DebugDescription
    {
      get
      {
        return "Catalog";
      }
    }
  }

  /// <summary>
  /// Raised once per catalog attempt; success is reported only after every catalog entry has been
  /// integrated and stale packs handled.
  /// </summary>
  public delegate void OnCatalogRetrievedHandler(bool success, string msg);
  public event OnCatalogRetrievedHandler OnCatalogRetrieved;

  private void CatalogRetrievalResult(bool success, string msg)
  {
    if (OnCatalogRetrieved != null)
      OnCatalogRetrieved(success, msg);
  }

  /// <summary>
  /// The catalog is applied in a coroutine because it waits for tracking loads and spreads pack
  /// integration over frames.
  /// </summary>
  private void OnCatalogDownloadSuccess(Download download)
  {
    StartCoroutine(LoadPagePacksFromCatalog(download.Path));
  }

  /// <summary>
  /// OnDownloadFailure also passes the catalog download to DownloadComplete after this runs.
  /// </summary>
  private void OnCatalogDownloadFailure(Download download)
  {
    Logger.LogError(this, "Error downloading catalog: " + download.ErrorMessage);
    CatalogRetrievalResult(false, "WWW Error: " + download.ErrorMessage);
  }

  /// <summary>
  /// True while any installed pack is either loading its tracking data or still waiting in the
  /// tracking queue.
  /// </summary>
  private bool StillPagesWaitingToLoad()
  {
    for (int i = 0; i < pagePacks.Count; i++)
    {
      if (pagePacksLoading.Contains(pagePacks[i]) || pagePackTrackingLoadQueue.Contains(pagePacks[i]))
      {
        return true;
      }
    }

    return false;
  }

  
  /// <summary>
  /// Display order comes from the resource database record that LoadPagePacksFromCatalog sets to
  /// the pack's catalog index. A pack with no record gets 999, so it sorts after catalog packs
  /// whose index is below 999.
  /// </summary>
  public int GetPagePackOrder(string code)
  {
    ResourceDatabase.PagePackNode node = resourceDatabase.GetPagePackRecord(code);

    if(node != null)
    {
      return node.displayOrder;
    }

    return 999;
  }
  

  /// <summary>
  /// Checks only the applied catalog path, not any timestamped download.
  /// </summary>
  public bool CatalogExists()
  {
    return File.Exists(xmlFilePath);
  }

  /// <summary>
  /// Writes the encrypted database back to resources.xml; nothing happens if the database was never
  /// loaded.
  /// </summary>
  public void SaveResourcesDatabase()
  {
    if(resourceDatabase != null)
    {
      CryptUtils.SaveEncryptedString(resourcesXml, ResourceDatabase.ResourceDatabaseAsString(resourceDatabase));
      resourceDatabase.Report();
    }
  }

  /// <summary>
  /// The ordering in the xml file is the order of appearance within the support features screen
  /// </summary>
  private IEnumerator LoadPagePacksFromCatalog(string xmlPath)
  {
    // The catalog is not applied while any pack is loading or queued for tracking.
    while (StillPagesWaitingToLoad())
    {
      // Whilst Pages (PagePacks & Tracking) are loading or unloading we wait
      yield return new WaitForFixedUpdate();
    }

    // A missing file reports a load error and leaves the installed packs untouched.
    if (!File.Exists(xmlPath))
    {
      Logger.Log(this, "Cannot load catalog XML. File not found.");
      CatalogRetrievalResult(false, "Load Error");

      yield break;
    }

    //Read XML
    string xmlContents;
    if (AppSettings.Instance.encryptCatalog)
    {
      xmlContents = CryptUtils.LoadEncryptedString(xmlPath);
    }
    else
    {
      xmlContents = File.ReadAllText(xmlPath);
    }
    // Uses the same encryption setting for reading that RetrieveCatalog passed to the download.
    Catalog c = Catalog.LoadFromString(xmlContents);

    // The unparsable file is deleted so it cannot be picked up again. When xmlPath is the applied
    // catalog, that file is deleted too.
    if (c == null || c.errorLoading)
    {
      File.Delete(xmlPath);

      Logger.LogError(this, "Cannot load catalog XML. Error deserializing XML.");
      CatalogRetrievalResult(false, "Load Error");

      yield break;
    }

    // Reached only after a successful parse. The old catalog is deleted first because File.Move
    // does not overwrite an existing destination.
    if (xmlPath != xmlFilePath)
    {
      if (File.Exists(xmlFilePath))
        File.Delete(xmlFilePath);

      File.Move(xmlPath, xmlFilePath);
    }
    
    // here we have the country of the user
    AnalyticsManager.Instance.CountryCode = c.Root.AccessParameters.CountryCode;
    Logger.Log(this, "Country code: " + AnalyticsManager.Instance.CountryCode);

    // Each pack's display order is its index in the catalog; for example, the third entry gets 2.
    for (int i = 0; i < c.Root.Catalog.PagePacks.Count; i++)
    {
      // update catalogue server display order
      ResourceDatabase.PagePackNode node = resourceDatabase.GetOrCreatePagePackRecord(c.Root.Catalog.PagePacks[i].PagePackCode);
      node.displayOrder = i;
    }

    // One entry is integrated per frame, because each install can touch the UI, the disk and the
    // download queue.
    foreach (Catalog.PagePackNode ppn in c.Root.Catalog.PagePacks)
    {
      IntegrateNewPagePackFromCatalogNode(ppn);
      yield return new WaitForEndOfFrame();
    }

    // remove old pagepacks from UI
    for (int i = 0; i < pagePacks.Count; i++)
    {
      // Packs no longer listed in the catalog are either removed or hidden.
      PagePack pp = pagePacks[i];

      if (c.Root.Catalog.PagePacks.FirstOrDefault(p => p.PagePackCode == pp.code) == null)
      {
        // A pack with no loaded bundle, or one the user never viewed, is removed completely. i is
        // decremented because RemovePagePack takes it out of pagePacks and shifts later entries
        // down. Its directory is deleted afterwards using the pack's own path.
        if (pp.asset.bundle == null || !pp.HasBeenViewed)
        {
          Logger.Log(this, "Page Pack " + pp.code + " has been removed from server, there was no valid asset bundle so removing it from disk");
          RemovePagePack(pp);
          i--;
          Directory.Delete(pp.PagePackLocalDirectory, true);
        }
        else
        {
          // A viewed pack with a loaded bundle is kept in memory but hidden and taken out of the
          // UI.
          pp.InitiallyHidden = true;
          pp.HasBeenViewed = false;

          UIController.Instance.RemovePagePackFromUI(pp);

          Logger.LogWarning(this, "Page pack " + pp.code + " has been removed from server, so was hidden in the app");
        }
      }
    }

    CatalogRetrievalResult(true, "Success");
  }
    
  private void ClearPagePacks()
  {
    bool trackerEnabled = false;
    bool trackerChanged = false;

    // The enabling and disabling of the tracker is important because RemovePagePack can only be used when the tracker is running
    if (VuforiaBehaviour.Instance != null)
    {
      if (!VuforiaBehaviour.Instance.enabled)
      {
        // The tracker was disabled, so false is recorded and restored after the removals.
        trackerEnabled = VuforiaBehaviour.Instance.enabled;
        VuforiaBehaviour.Instance.enabled = true;
        trackerChanged = true;
      }
    }

    // RemovePagePack takes the pack out of pagePacks, so this loop ends once the list is empty.
    while (pagePacks.Count > 0)
    {
      RemovePagePack(pagePacks[0]);
    }

    // Restore original tracker setting
    if (VuforiaBehaviour.Instance != null && trackerChanged)
    {
      VuforiaBehaviour.Instance.enabled = trackerEnabled;
    }
  }
    

  /// <summary>
  /// True once the local scan has finished and every queued local pack has either loaded its
  /// tracking or been dropped because its tracking zip was not valid. Queued downloads start only
  /// after this holds.
  /// </summary>
  public bool HasLoadedAllLocalPagePacks()
  {
    return ProcessedLocalPagePacks && (QueuedLocalPagePacks.Count == 0);
  }

  public int QueuedLocalPagePackCount()
  {
    return QueuedLocalPagePacks.Count;
  }

  private List<PagePack> QueuedLocalPagePacks;
  private bool ProcessedLocalPagePacks;

  public int TotalLocalPagePacks { get; private set; }

  /// <summary>
  /// Started from outside this class. It scans each subdirectory of the DLC directory for
  /// pagepack.xml and rebuilds a pack from each file it can parse. It then installs the packs one
  /// per frame, marks the local scan as done and starts any downloads that were held back.
  /// </summary>
  public IEnumerator LoadLocalPagePacks()
  {
    //Make sure both directories are created before we check for offline pagePacks
    yield return new WaitForEndOfFrame();

    List<PagePack> PagePacksToInstall = new List<PagePack>();

    string[] dirs = Directory.GetDirectories(dlcDirectory);

    foreach (string dir in dirs)
    {
      string xmlPath = Path.Combine(dir, PagePackXMLFileName);

      if (File.Exists(xmlPath))
      {
        Logger.Log(this, "Loading local pack: " + xmlPath);

        // Extract info from xml
        string xmlContents;
        if (AppSettings.Instance.encryptCatalog)
        {
          xmlContents = CryptUtils.LoadEncryptedString(xmlPath);
        }
        else
        {
          xmlContents = File.ReadAllText(xmlPath);
        }
        Catalog.PagePackNode ppn = Catalog.LoadPagePackNodeFromString(xmlContents);

        if (ppn != null)
        {
          PagePack pp = PagePack.FromCatalogNode(ppn, false);

          if (pp == null)
          {
            Logger.LogError(this, "Could not load page pack from XML: " + xmlPath);
          }
          else
          {
            Logger.Log(this, "Page pack: " + pp.name + " Loaded from Catalog. Status is: " + pp.status);

            // Packs are flagged as coming from the local cache; InstallPagePack clears the flag
            // again when the pack's tracking zip is not valid.
            pp.fromLocalCache = true;

            // QueuedLocalPagePacks tracks which packs still have to load tracking before downloads
            // may start. PagePacksToInstall is kept separately because installing can remove
            // entries from the queue. TotalLocalPagePacks is not decremented anywhere in this
            // class.
            QueuedLocalPagePacks.Add(pp);
            PagePacksToInstall.Add(pp);

            TotalLocalPagePacks++;
          }
        }
      }
    }

    // Every pack is queued before the first install, so a pack that finishes early cannot make the
    // queue look empty while others are still unscanned.
    foreach (PagePack pp in PagePacksToInstall)
    {
      InstallPagePack(pp);
      yield return new WaitForEndOfFrame();
    }

    // Set only after every install, so HasLoadedAllLocalPagePacks stays false during the loop even
    // if the queue briefly empties.
    ProcessedLocalPagePacks = true;

    StartQueuedDownloads();
  }

  /// <summary>
  /// Takes the pack out of the UI and the list and frees its loaded data; files on disk are left
  /// alone.
  /// </summary>
  private void RemovePagePack(PagePack pp)
  {
    Logger.Log(this, "Removing page pack: " + pp.code + ", Version " + pp.version + ", Local " + pp.fromLocalCache);
    
    UIController.Instance.RemovePagePackFromUI(pp); // Remove Views
    pagePacks.Remove(pp);                           // Remove Page Pack from list

    pp.FreeResources();                             // Remove PageView AssetBundles and clears and destroys data structures
  }


  /// <summary>
  /// Installs or replaces the pack with the same code, then either queues its tracking load or
  /// waits for the tracking zip to become valid. It saves the pack's XML, starts its preliminary
  /// and missing downloads, and returns true on every path.
  /// </summary>
  public bool InstallPagePack(PagePack pp)
  {
    Logger.Log(this, "Installing page pack: " + pp.code);

    // asset minApp version
    if (!AppSettings.Instance.AcceptedDLCVersions.Contains(pp.asset.minAppVersion))
    {
      Logger.Log(this, "Page Pack " + pp.code + " has a higher asset minAppVersion than is accepted by the app");
    }

    // If there is already a Page Pack with the same code, remove it
    PagePack other = pagePacks.FirstOrDefault(p => p.code == pp.code);
    // The replaced pack is flagged before its resources are freed.
    if (other != null)
    {
      other.newVersionPending = true;
      RemovePagePack(other);
    }

    // Add pagepack to list of PagePacks
    pagePacks.Add(pp);
    
    // Add Page pack to UI
    UIController.Instance.AddPagePackToUI(pp);


    // If the tracking zip is ready to go then load the tracking
    if (pp.trackingZip.status == Resource.Status.Valid)
    {
      // Load the tracking data after a delay, ensuring AssetBundles have loaded, etc
      LoadPagePackTracking(pp);
    }
    else
    {
      // If pageTextures are not valid but there is tracking, then it is no longer a local pagePack
      if (QueuedLocalPagePacks.Contains(pp))
      {
        QueuedLocalPagePacks.Remove(pp);

        if (HasLoadedAllLocalPagePacks())
          StartQueuedDownloads();
      }

      pp.fromLocalCache = false;

      // The handler runs on every status change of the tracking zip and queues the tracking load
      // only when the status is Valid.
      pp.trackingZip.OnStatusChanged += (r) =>
        {
          if (pp.trackingZip.status == Resource.Status.Valid)
          {
            Logger.Log(this, "Tracking data ready: " + pp.code);

            // Load the tracking data now that it has been downloaded
            LoadPagePackTracking(pp);
          }
        };
    }
    
    // The saved XML is what LoadLocalPagePacks reads on the next launch.
    SavePagePackXML(pp);

    pp.DownloadPreliminaryData();

    pp.CheckResources(); // pagepack will take care of downloading any missing required resources

    pagePackRecentlyInstalled = true;

    return true;
  }

  /// <summary>
  /// Refreshes in-app purchases at most once per frame after installs. It then shows the summed
  /// speed of all active downloads. For example, a total of 2,500,000 is shown as 2 MBps, 5,000 as
  /// 4 KBps, and anything up to 1024 as the raw value in Bps.
  /// </summary>
  public void LateUpdate()
  {
    if (pagePackRecentlyInstalled)
    {
      IAPManager.Instance.InAppPurchase.InAppPurchaseRefresh();
      pagePackRecentlyInstalled = false;
    }

    if (downloadSpeedLabel != null)
    {
      float total = 0f;

      foreach (Download d in currentDownloads)
      {
        total += d.GetDownloadSpeed(1f);
      }

      if (total > 1024 * 1024)
      {
        downloadSpeedLabel.text = ((int)(total / (1024 * 1024))).ToString() + " MBps";
      }
      else if (total > 1024)
      {
        downloadSpeedLabel.text = ((int)(total / 1024)).ToString() + " KBps";
      }
      else
      {
        downloadSpeedLabel.text = total.ToString() + " Bps";
      }
    }
  }

  /// <summary>
  /// The encryption choice follows encryptCatalog, the same flag LoadLocalPagePacks uses to read
  /// this file back.
  /// </summary>
  private void SavePagePackXML(PagePack pp)
  {
    if (AppSettings.Instance.encryptCatalog)
    {
      CryptUtils.SaveEncryptedString(Path.Combine(pp.PagePackLocalDirectory, PagePackXMLFileName), Catalog.GetPagePackNodeAsString(pp.PagePackNode));
    }
    else
    {
      System.IO.File.WriteAllText(Path.Combine(pp.PagePackLocalDirectory, PagePackXMLFileName), Catalog.GetPagePackNodeAsString(pp.PagePackNode));
    }
  }

  /// <summary>
  /// Decides whether a catalog entry replaces the installed pack with the same code. A new code is
  /// installed. A different tracking-zip hash means immediate replacement. With the same tracking
  /// but a different revision, the new pack is installed when it is complete or lacks only
  /// non-essentials, or when the installed one also lacks essentials; otherwise it is parked as
  /// LatestPagePack. An equal revision changes nothing.
  /// </summary>
  private void IntegrateNewPagePackFromCatalogNode(Catalog.PagePackNode ppn)
  {
    PagePack existingPP = pagePacks.FirstOrDefault(p => p.code == ppn.PagePackCode);

    if (existingPP == null)
    {
      // Create Page Pack using PagePackNode that was in catalog
      PagePack pagePack = PagePack.FromCatalogNode(ppn, false);
      if (pagePack == null)
      {
        Logger.LogError(this, "Could not load page pack");
      }
      else
      {
        // Inatall the page pack now
        InstallPagePack(pagePack);
      }
    }
    else // Sadly, if it already existed
    {
      // This flag is false and not reassigned, so only the hash comparison selects the first
      // branch.
      bool savegameIsIncompatibleHeuristic = false;

      bool sameTrackingZip = HashUtils.CompareHashes(existingPP.trackingZip.hash, ppn.TrackingZip.Hash);

      if (savegameIsIncompatibleHeuristic || !sameTrackingZip)
      {
        // Create Page Pack using PagePackNode that was in catalog
        PagePack pagePack = PagePack.FromCatalogNode(ppn, false);
        if (pagePack == null)
        {
          Logger.LogError(this, "Could not load page pack");
        }
        else
        {
          Logger.Log(this, "New " + pagePack.code + " page pack has different tracking data. It will be installed immediately. " + existingPP.trackingZip.hash + " vs " + pagePack.trackingZip.hash);

          // Inatall the page pack now
          InstallPagePack(pagePack);
        }
      }
      else
      {
        if (existingPP.revision != ppn.Revision)
        {
          // Create Page Pack using PagePackNode that was in catalog
          PagePack pagePack = PagePack.FromCatalogNode(ppn, false);
          if (pagePack == null)
          {
            Logger.LogError(this, "Could not load page pack");
          }
          else
          {
            // If the current installed version is complete then we can just replace them
            if (pagePack.status == PagePack.Status.Complete || pagePack.status == PagePack.Status.MissingNonEssentials)
            {
              Logger.Log(this, "New " + pagePack.code + " page pack available, and is complete or only missing non essentials. It will be installed immediately.");

              // Inatall the new version immediately
              InstallPagePack(pagePack);
            }
            // If the new version is incomplete and essentials are still there then we can wait for the new version to download
            else if (existingPP.status != PagePack.Status.Complete && existingPP.status != PagePack.Status.MissingNonEssentials)
            {

              Logger.Log(this, "New " + pagePack.code + " page pack available, and the previous one is missing essentials. It will be installed immediately.");

              // Inatall the new version immediately
              InstallPagePack(pagePack);
            }
            else
            {
              // The installed pack keeps running and the newer one is only held on it.
              existingPP.LatestPagePack = pagePack;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Does nothing for null, or when on-demand data for the pack is already downloading, so repeated
  /// taps do not start the same downloads twice.
  /// </summary>
  public void DownloadPagePack(PagePack pp)
  {
    if (pp == null)
      return;
    
    //if page isn't loaded
    if (pp.IsDownloadingOnDemandData())
      return;

    pp.DownloadRemainingData();
  }
  
  #region Download Handling
  /// <summary>
  /// Searches only active downloads, matched by local path; a pending resource returns null.
  /// </summary>
  public Download GetResourceDownloader(Resource r)
  {
    Download d = currentDownloads.Find(dl => dl.Path == r.LocalPath);

    return d;
  }
  /// <summary>
  /// This function downloads a resource from the CDN
  /// </summary>
  public void DownloadResource(Resource r)
  {
    if (AppSettings.Instance.UseDLC)
    {
      Logger.Log(this, "Download resource: " + r.guid);

      r.downloading = true;

      Download dl = currentDownloads.Find(d => d.Path == r.LocalPath);

      if (dl != null)
      {
        Logger.Log(this, "Adding listener to existing download for: " + r.guid);

        dl.AddListener(r);
      }
      else
      {
        Logger.Log(this, "Adding new download for: " + r.guid);

        QueueDownload(r);
      }
    }
  }

  public int PendingDownloadCount
  {
    get { return pendingDownloadsResource.Count ; }
  }

  public int CurrentDownloadCount
  {
    get { return currentDownloads.Count ; }
  }

  public List<Resource> pendingDownloads
  {
    get
    {
      return pendingDownloadsResource;
    }
  }

  /// <summary>
  /// Pending resources wait here, kept in the order set by ReorderPendingDownloads;
  /// currentDownloads holds the active Download components.
  /// </summary>
  private List<Resource> pendingDownloadsResource = new List<Resource>();
  private List<Download> currentDownloads = new List<Download>();

  private readonly int MaxSimultaneousDownloads = 5;

  /// <summary>
  /// Progress counters. bytesToBeDownloaded sums every queued or added size, the completed counter
  /// sums finished download sizes, and the highest percentage keeps the reported progress from
  /// going backwards. All three return to zero when the queue and active set both empty.
  /// </summary>
  private long bytesToBeDownloaded;
  private long completedFileBytesDownloadedSinceReset;
  private float highestPercentageSinceReset;
  
  /// <summary>
  /// Purely here to permit re-ordering of this list according to some other metric
  /// </summary>
  public void ReorderPendingDownloads()
  {
    pendingDownloadsResource.Sort();
    pendingDownloadsResource.Reverse();
  }
  
  /// <summary>
  /// Builds one URL per blob base by appending the resource guid. It creates a Download component
  /// of the configured kind, listened to by both the resource and this manager, and counts it as
  /// active. Pending resources with the same local path are then attached to it and removed from
  /// the queue, so they do not download the file again.
  /// </summary>
  private void StartDownload(Resource r)
  {
    List<string> urls = new List<string>();

    foreach (string b in AppSettings.Instance.GetBlobURLs())
    {
      urls.Add(b + r.guid);
    }

    Download dl = null;

    switch (AppSettings.Instance.downloadMode)
    {
    case AppSettings.DownloadMode.WWW:
      dl = gameObject.AddComponent<DownloadWWW>();
      break;

    case AppSettings.DownloadMode.WebClient:
      dl = gameObject.AddComponent<DownloadWebClient>();
      break;

    case AppSettings.DownloadMode.UnityWebRequest:
      dl = gameObject.AddComponent<DownloadUnityWebRequest>();
      break;
    }

    dl.AddListener(r);
    dl.AddListener(this);

    dl.ConfigureDownload(urls, r, false, false);

    currentDownloads.Add(dl);
    dl.StartDownload();

    // Go through rest of list with duplicates
    List<Resource> duplicates = pendingDownloadsResource.FindAll(_rs => _rs.LocalPath == r.LocalPath);

    for (int i = 0; i < duplicates.Count ; i++)
    {
      Logger.Log(this, "Adding listener to existing download for: " + duplicates[i].guid);

      dl.AddListener(duplicates[i]);
      pendingDownloadsResource.Remove(duplicates[i]);
    }
  }

  /// <summary>
  /// Fills free slots up to MaxSimultaneousDownloads from the head of the pending list, but only
  /// once every local pack has been handled.
  /// </summary>
  private void StartQueuedDownloads()
  {
    if (HasLoadedAllLocalPagePacks())
    {
      while ((currentDownloads.Count < MaxSimultaneousDownloads) && (pendingDownloadsResource.Count > 0))
      {
        Resource r = pendingDownloadsResource[0];
        pendingDownloadsResource.RemoveAt(0);

        StartDownload(r);
      }
    }
  }

  /// <summary>
  /// Either downloads right away - when we're not at capacity
  /// Or adds this download to the queue
  /// </summary>
  private void QueueDownload(Resource r)
  {
    if ((HasLoadedAllLocalPagePacks()) && (currentDownloads.Count < MaxSimultaneousDownloads))
    {
      StartDownload(r);
    }
    else
    {
      if (!pendingDownloadsResource.Contains(r))
      {
        Logger.Log(this, "Queueing download for: " + r.DebugDescription);

        pendingDownloadsResource.Add(r);
        ReorderPendingDownloads();
      }
    }
    bytesToBeDownloaded += r.size;
  }

  public void OnDownloadProgress(Download download)
  {
  }

  /// <summary>
  /// The catalog has its own handling; every other successful download frees its slot.
  /// </summary>
  public void OnDownloadSuccess(Download download)
  {
    if (CatalogDownload != null && download == CatalogDownload)
    {
      OnCatalogDownloadSuccess(download);
    }
    else
    {
      DownloadComplete(download);
    }
  }

  /// <summary>
  /// DownloadComplete runs for every failure too, so a failed resource download still frees its
  /// slot and lets the next pending one start.
  /// </summary>
  public void OnDownloadFailure(Download download)
  {
    if (CatalogDownload != null && download == CatalogDownload)
    {
      OnCatalogDownloadFailure(download);
    }

    DownloadComplete(download);
  }

  /// <summary>
  /// Frees the finished download's slot and counts its size as done. It starts only the next single
  /// pending resource, since one slot was freed. When nothing is pending or active, the progress
  /// counters are reset so the next batch starts from zero.
  /// </summary>
  private void DownloadComplete(Download download)
  {
    currentDownloads.Remove(download);

    completedFileBytesDownloadedSinceReset += download.Size;

    if (pendingDownloadsResource.Count > 0)
    {
      Resource r = pendingDownloadsResource[0];
      pendingDownloadsResource.RemoveAt(0);

      StartDownload(r);
    }
    else if (currentDownloads.Count == 0)
    {
      bytesToBeDownloaded = 0;
      completedFileBytesDownloadedSinceReset = 0;

      highestPercentageSinceReset = 0f;
    }

    if (UIController.Instance != null && (UIController.Instance.GetCurrentScreen() == UIController.UIScreenID.Settings))
    {
      // refresh download stats if visible
      UIController.Instance.settingsScreen.RefreshCacheDirSize();
    }
  }
  #endregion

  /// <summary>
  /// Uses the resource database when it is loaded. Otherwise it hashes the file with SHA-1, or
  /// returns an empty string if the file is missing.
  /// </summary>
  public string GetHash(string filename)
  {
    if (resourceDatabase != null)
    {
      return resourceDatabase.GetHash(filename);
    }

    if (!File.Exists(filename))
      return string.Empty;

    return HashUtils.GenerateSHA1HashForFile(filename);
  }

  public bool ContentIsDownloading
  {
    get
    {
      return currentDownloads.Count > 0;
    }
  }

  /// <summary>
  /// Reports the number of active downloads and the sum of their sizes through the ref parameters.
  /// </summary>
  public void GetCurrentDownloadStats(ref int count, ref int size)
  {
    count = currentDownloads.Count;

    size = 0;

    for (int i = 0; i < count; i++)
    {
      size += currentDownloads[i].Size;
    }
  }

  public void GetPendingDownloadStats(ref int count, ref int size)
  {
    count = pendingDownloadsResource.Count;

    size = 0;

    for (int i = 0; i < count; i++)
    {
      size += pendingDownloadsResource[i].size;
    }
  }
  
  /// <summary>
  /// LoadPagePackTracking fills the queue and the processor drains it one pack at a time.
  /// pagePacksLoading holds the packs whose loading has stopped the tracker.
  /// </summary>
  private Queue<PagePack> pagePackTrackingLoadQueue = new Queue<PagePack>();
  private List<PagePack> pagePacksLoading = new List<PagePack>();

  public void LoadPagePackTracking(PagePack pagePack)
  {
    pagePackTrackingLoadQueue.Enqueue(pagePack);
  }

  /// <summary>
  /// Waits for each pack's load coroutine to finish before taking the next one, so tracking data
  /// sets are never loaded in parallel.
  /// </summary>
  private IEnumerator LoadPagePackingTrackingQueueProcessor()
  {
    while (true)
    {
      if (pagePackTrackingLoadQueue.Count > 0)
      {
        PagePack pagePack = pagePackTrackingLoadQueue.Dequeue();
        yield return StartCoroutine(LoadPagePackTrackingCo(pagePack));
      }

      yield return new WaitForEndOfFrame();
    }
  }

  /// <summary>
  /// Returns 1 when nothing has been queued since the last reset. Otherwise it divides finished
  /// plus in-progress bytes by the queued total, but never reports less than before. For example,
  /// with 10 MB queued, 4 MB finished and 1 MB in flight it returns 0.5. If more work is added and
  /// the ratio drops to 0.4, it still returns 0.5.
  /// </summary>
  public float GetTotalDownloadProgress()
  {
    if (bytesToBeDownloaded == 0)
    {
      return 1;
    }

    float bytesDownloaded = completedFileBytesDownloadedSinceReset;

    for (int i = 0; i < currentDownloads.Count; i++)
    {
      bytesDownloaded += currentDownloads[i].BytesDone;
    }

    float percentage = bytesDownloaded / bytesToBeDownloaded;
    
    if(percentage > highestPercentageSinceReset)
    {
      highestPercentageSinceReset = percentage;
    }

    return highestPercentageSinceReset;
  }

  /// <summary>
  /// Lets a download started elsewhere count toward the active slots and the progress total, and
  /// routes its completion through DownloadComplete.
  /// </summary>
  public void AddDownloadingFile(Download download)
  {
    download.AddListener(this);
    currentDownloads.Add(download);
    bytesToBeDownloaded += download.Size;
  }

  /// <summary>
  /// When no object tracker exists, the pack is not added to pagePacksLoading, so
  /// ResumeTrackerIfDoneLoading later has nothing to remove for it.
  /// </summary>
  private void StopTrackerToLoadPagePack(PagePack pagePack)
  {
    ObjectTracker trackerBeh = TrackerManager.Instance.GetTracker<ObjectTracker>();

    if (trackerBeh == null)
    {
      Logger.LogError(this, "Could not get ImageTracker reference");
      return;
    }

    trackerBeh.Stop();
    Logger.Log(this, "Stopping image tracker. Pack: " + pagePack.code);
    pagePacksLoading.Add(pagePack);
  }

  /// <summary>
  /// The tracker restarts only when the last loading pack finishes, so overlapping loads keep it
  /// stopped.
  /// </summary>
  private void ResumeTrackerIfDoneLoading(PagePack pagePack)
  {
    pagePacksLoading.Remove(pagePack);

    if (pagePacksLoading.Count == 0)
    {
      ObjectTracker trackerBeh = TrackerManager.Instance.GetTracker<ObjectTracker>();

      if (trackerBeh == null)
      {
        Logger.LogError(this, "Could not get ImageTracker reference");
        return;
      }

      trackerBeh.Start();
      Logger.Log(this, "Restarting image tracker. Last pack: " + pagePack.code);
    }
    else
    {
      Logger.Log(this, pagePacksLoading.Count + " page packs are still loading. Keeping tracker stopped for now.");
    }
  }


  /// <summary>
  /// Removes every pack, drops pending and active downloads (destroying their components), empties
  /// the tracking queue, and deletes and recreates the DLC, PDF and pages directories.
  /// </summary>
  public void ClearLocalCache()
  {
    ClearPagePacks();

    highestPercentageSinceReset = 0f;
    completedFileBytesDownloadedSinceReset = 0;

    pendingDownloadsResource.Clear();

    foreach (Download dl in currentDownloads)
    {
      Destroy(dl);
    }

    currentDownloads.Clear();

    pagePackTrackingLoadQueue.Clear();

    if(Directory.Exists(dlcDirectory))
      Directory.Delete(dlcDirectory, true);

    Directory.CreateDirectory(dlcDirectory);

    if(Directory.Exists(pdfDirectory))
      Directory.Delete(pdfDirectory, true);

    Directory.CreateDirectory(pdfDirectory);

    if(Directory.Exists(pageTextureDirectory))
      Directory.Delete(pageTextureDirectory, true);

    Directory.CreateDirectory(pageTextureDirectory);
  }

  public ResourceDatabase resourceDatabase { get; private set; }

  // Called once per pagepack required to start tracking, that pages show up in Vuforia, all ID's stored, all Page GameObjects known to manager
  private IEnumerator LoadPagePackTrackingCo(PagePack pagePack)
  {
    Logger.Log(this, "Loading page pack tracking: " + pagePack.code);

    // We need to stop the tracker to load pagepacks, as the load process uses some blocking compute to 
    // redirect references from an ambiguous memory retained file structure to scripted references
    StopTrackerToLoadPagePack(pagePack);
    
    pagePack.PrepareTrackingData();

    // When the data set fails to load, the tracker is released and no pages are wired up.
    if (!pagePack.LoadDataSet())
    {
      ResumeTrackerIfDoneLoading(pagePack);
      yield break;
    }

    yield return new WaitForEndOfFrame();

    // We need to wait because Unity doesn't process creation of Resources (Sprites) for small periods of time

    pagePack.ActivateDataSet();
    // The tracker resumes right after activation; the wiring below does not need it stopped.
    ResumeTrackerIfDoneLoading(pagePack);

    pagePack.pagePackGO = new GameObject("Page Pack: " + pagePack.code + ", Revision " + pagePack.revision + ", Local: " + pagePack.fromLocalCache);

    IEnumerable<TrackableBehaviour> trackableBehaviours = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();

    // Go through all trackable behaviours found in tracking zip and match their code to an object make from the page pack's xml file (pagebehaviour)
    foreach (TrackableBehaviour tb in trackableBehaviours)
    {
      // Only trackables belonging to this pack's data set are handled; others already present in
      // the state manager are skipped.
      if (pagePack.DataSet.Contains(tb.Trackable))
      {
        string code = "";
        code = tb.TrackableName;

        // The trackable name is used as the page code.
        Page page = pagePack.GetPage(code);

        // Set references if page found
        if (page == null)
        {
          Logger.LogWarning(this, "There is no page in the pack " + pagePack.name + " matching the code " + code);
          tb.gameObject.name = "Trackable " + tb.Trackable.ID + ": " + code + ", No page found";
          tb.transform.parent = pagePack.pagePackGO.transform;
        }
        else if (page.pageGO == null)
        {
          page.trackableBehaviour = tb;
          page.trackableBehaviour.gameObject.name = "Trackable " + page.trackableBehaviour.Trackable.ID + ": " + code;
          page.trackableBehaviour.transform.parent = pagePack.pagePackGO.transform;

          // The hierarchy is trackable, then page object, then scene object, all with identity
          // local transforms, so scene content sits at the target's origin and follows it.
          page.pageGO = new GameObject("Page: " + code + ", MinAppVersion " + pagePack.asset.minAppVersion);

          page.sceneGO = new GameObject(page.code + " Scene");
				  page.sceneGO.transform.parent = page.pageGO.transform;

				  page.sceneGO.transform.localScale = Vector3.one;
				  page.sceneGO.transform.localPosition = Vector3.zero;
				  page.sceneGO.transform.localRotation = Quaternion.identity;

          page.pageGO.transform.parent = page.trackableBehaviour.gameObject.transform;
          page.pageGO.transform.localScale = Vector3.one;
				  page.pageGO.transform.localPosition = Vector3.zero;
				  page.pageGO.transform.localRotation = Quaternion.identity;

          // An exact type comparison: image targets take their size from the target and get a
          // ColARPage component, multi targets use a unit size and get a ColARMultiPage component.
          // A subclass of either type matches neither branch.
          if(page.trackableBehaviour.GetType() == typeof(ImageTargetBehaviour))
          {
            page.targetWidth = (page.trackableBehaviour as ImageTargetBehaviour).GetSize().x;
            page.targetHeight = (page.trackableBehaviour as ImageTargetBehaviour).GetSize().y;

            ColARPage cp = page.pageGO.AddComponent<ColARPage>();
            cp.Register(page);
          }
          else if(page.trackableBehaviour.GetType() == typeof(MultiTargetBehaviour))
          {
            page.targetWidth = 1f;
            page.targetHeight = 1f;

            ColARMultiPage cmp = page.pageGO.AddComponent<ColARMultiPage>();
            cmp.Register(page);
          }
        }
      }
    }

    // If no current downloads we can start downloading resources now
    if(QueuedLocalPagePacks.Contains(pagePack))
    {
      QueuedLocalPagePacks.Remove(pagePack);

      if(HasLoadedAllLocalPagePacks())
        StartQueuedDownloads();
    }
  }
  
  // When a local Page has been scanned find the PagePack this is a member of
  public PagePack GetPagePackForPage(string pageCode)
  {
    for (int i = 0; i < pagePacks.Count; i++)
    {
      if (pagePacks[i].GetPage(pageCode) != null)
      {
        return pagePacks[i];
      }
    }

    return null;
  }

  /// <summary>
  /// Linear search by pack code; null if none matches.
  /// </summary>
  public PagePack GetPagePack(string packCode)
  {
    for (int i = 0; i < pagePacks.Count; i++)
    {
      if (pagePacks[i].code == packCode)
      {
        return pagePacks[i];
      }
    }

    return null;
  }

  /// <summary>
  /// Returns the first pack with this purchase code, or null.
  /// </summary>
  public PagePack GetPagePackForIAP(string iapCode)
  {
    return pagePacks.FirstOrDefault(pp => pp.iapCode == iapCode);
  }

  /// <summary>
  /// True only when the pack's minimum app version is above the highest accepted version. For
  /// example, with accepted versions 3 and 4, a minimum of 5 returns true, while a minimum of 2
  /// returns false even though InstallPagePack logs it as not accepted.
  /// </summary>
  public bool RequiresAppUpdate(PagePack pagePack)
  {
    if(pagePack == null)
      return false;

    if(pagePack.asset.minAppVersion > AppSettings.Instance.AcceptedDLCVersions.Max())
    {
      return true;
    }

    return false;
  }
}
