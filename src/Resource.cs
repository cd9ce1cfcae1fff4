using UnityEngine;
using System.IO;

/// <summary>
/// A downloadable item owned by a page pack; its status reflects whether the local copy's hash
/// matches the expected hash, and it sorts by download priority.
/// </summary>
public class Resource : Download.DownloadListener, System.IComparable<Resource>
{
    public enum DownloadBehaviour
    {
        AlwaysDownload,
        DownloadOnAppLoad = AlwaysDownload,
		DownloadOnDemand
    }

	public DownloadBehaviour downloadBehaviour = DownloadBehaviour.DownloadOnDemand;

    public delegate void ResourceEventHandler(Resource r);
    public event ResourceEventHandler OnStatusChanged;
    public event ResourceEventHandler OnResourceReady;
    public event ResourceEventHandler OnResourceDownloaded;

    public delegate void ResourceFailedEventHandler(Resource r, string error);
    public event ResourceFailedEventHandler OnResourceDownloadFailed;

    public string description;
    public System.Guid guid;
    public string hash;
    public int size;
    public string localHash;

	public bool downloading;
	public float downloadProgress;
	public float downloadTime;

	/// <summary>
	/// Setting downloadPriority also pushes the new value to any active downloader for this
	/// resource, so queued downloads are reordered.
	/// </summary>
	private int downloadpriority = 0;
	public int downloadPriority
	{
		get {
			return downloadpriority;
		} set {
			downloadpriority = value;
			var d = PagePackManager.Instance.GetResourceDownloader (this);
			if (d != null) {
				d.UpdatePriority(downloadpriority);
			}
		}
	}

    #region Download.DownloadListener callbacks
    public void OnDownloadProgress(Download download)
    {
		downloading = true;
		// A progress of exactly 1 is left for OnDownloadSuccess to record, so the bar only reaches
		// 1 once the download has succeeded.
		if(download.Progress != 1)
			downloadProgress = download.Progress;
    }

    public void OnDownloadSuccess(Download download)
    {
		downloading = false;
		downloadProgress = 1;
		downloadTime = download.DownloadTime;

		Logger.Log(this, OwnerPack.name + ":" + DebugDescription + " Download complete ("+downloadTime.ToString("0.00")+" seconds): " + guid);

        
        // Check hash
        Check();

        if (status == Status.Valid)
        {
            // Resource valid, notify that it has completed downloading
            if (OnResourceDownloaded != null)
                OnResourceDownloaded(this);
        }
    }

    public void OnDownloadFailure(Download download)
    {
		downloading = false;
		downloadProgress = 0;

        // Re-checking after a failure lets the status pick up whatever partial or older copy is
        // left on disk.
        Check();

        // invoke our error delegate
        if (OnResourceDownloadFailed != null)
            OnResourceDownloadFailed(this, download.ErrorMessage);
    }
    #endregion

	/// <summary>
	/// Estimated from progress while downloading, for example 0.25 of a 4000 byte resource gives
	/// 1000.
	/// </summary>
	public int DownloadedBytes {
		get {
			if(status == Status.Valid)
				return size;
			if(downloading)
				return Mathf.RoundToInt(downloadProgress * size);
			return 0;
		}
	}

	public int BytesToDownload {
		get {
			if (status == Status.Valid)
				return 0;
			else
				return size;
		}
	}

    public enum Status
    {
        Invalid,
        Valid,
        Missing
    };

    [SerializeField]
    private Status _status;

    public Status status
    {
        get { return _status; }
        set {
            if(_status != value) {
                _status = value;
                if(OnStatusChanged != null)
                    OnStatusChanged(this);
            }
        }
    }

    public Resource()
    {
        _status = Status.Missing;
    }

    public Resource(PagePack ownerPack)
    {
        OwnerPack = ownerPack;
        _status = Status.Missing;
    }

    /// <summary>
    /// Hashes the local copy first, so a valid file is never fetched again.
    /// </summary>
    public void DownloadIfNecessary() {
        Check();
        if (status != Status.Valid)
            Download();
    }

	public void Download() {
		//If DLC is off do not recall resource downloads, as it is not neccessary
		if (AppSettings.Instance.UseDLC == true) {
			PagePackManager.Instance.DownloadResource (this);
		}
	}

    /// <summary>
    /// Checks if a resource's LOCALLY AVAILABLE COPY is valid (i.e. it will check localPath)
    /// </summary>
    private Status CheckStatus()
    {
        // Status rules: no file gives Missing, a file that cannot be opened gives Missing, a hash
        // mismatch gives Invalid, and a match gives Valid.
        var localPath = LocalPath;
        Status s = Status.Invalid; 
        if (File.Exists(localPath))
        {
            // Opening and closing the file here detects a copy still held open, for example one
            // still being written, which is treated as Missing rather than hashed.
            try
            {
                //If the file is in use and has not been closed properly, there could efinetly be a potential exception here 
                FileStream temp = File.Open(localPath, FileMode.Open);
                temp.Close();
            }
            catch (IOException)
            {
                s = Status.Missing;
                return s;
            }

            // Also stores the computed hash in localHash as a side effect.
            localHash = PagePackManager.Instance.GetHash(localPath);
            if (HashUtils.CompareHashes(localHash, hash))
            {
	            s = Status.Valid;
            }
            else
            {
                s = Status.Invalid;
            }
        }
        else
        {
            s = Status.Missing;
        }
        return s;
    }

    /// <summary>
    /// Checks the status and the hash of the local copy if the file exists
    /// <para>Triggers <see cref="OnStatusChanged"/> if the status changes</para>
    /// </summary>
    public void Check()
    {
        // Going through the status setter means OnStatusChanged fires only when the value actually
        // differs.
        status = CheckStatus();
    }

    /// <summary>
    /// Triggers <see cref="OnResourceReady"/> event. Used for resources that don't need to be downloaded from a pack
    /// </summary>
    public void NotifyReady()
    {
        if (OnResourceReady != null)
            OnResourceReady(this);
    }

    /// <summary>
    /// The local URL for this resource, regardless of whether it exists locally or not
    /// </summary>
    public virtual string LocalPath
    {
        get
        {
            return Path.Combine(OwnerPack.PagePackLocalDirectory, guid.ToString());
        }
    }

    /// <summary>
    /// The pagepack this resource belongs to
    /// </summary>
    public PagePack OwnerPack { get; private set; }

    /// <summary>
    /// A human readable name for this resource (useful for debugging)
    /// </summary>
    public virtual string DebugDescription
    {
        get {
            return (OwnerPack == null) ? description : OwnerPack.name + ":" + description;
        }
    }

    /// <summary>
    /// Compares the download priority of two resources, useful for comparing resources using linq
    /// </summary>
    public int CompareTo(Resource b)
    {
        return downloadPriority.CompareTo(b.downloadPriority);
    }
}
