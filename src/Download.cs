/*
 * Abstract base for components that fetch one resource to a local path. It holds the configuration
 * copied from a Resource, a progress value from 0 to 1, and listeners that are told of progress,
 * success and failure. Subclasses implement StartDownload and AbortDownload and report progress
 * through ProgressUpdateCallback. While isDownloading is set, Update measures throughput once a
 * second from timestamped packet sizes and aborts after ten zero-speed checks in a row. A
 * temporary file named from the target path is deleted when the component is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

public abstract class Download : MonoBehaviour, IComparable<Download>
{
    /// <summary>
    /// One received chunk: its byte count and the Time.realtimeSinceStartup value when it arrived.
    /// </summary>
    public struct DownloadPacketSize
    {
        public int receivedDataLength;
        public float time;
        public DownloadPacketSize(int dl, float t)
        {
            receivedDataLength = dl;
            time = t;
        }
    }

    public interface DownloadListener
    {
        void OnDownloadProgress(Download download);
        void OnDownloadSuccess(Download download);
        void OnDownloadFailure(Download download);
    }

    private float _progress;
    private long _BytesSinceLastProgressUpdate;

    protected float startTime;
    protected float endTime;

    protected bool isDownloading;

    protected float timeLastCheckedDownloadSpeed;
    protected int secondsSpeedHasBeenZero;

    public List<Download.DownloadPacketSize> receivedDataPacketSizes = new List<DownloadPacketSize>();


    /// <summary>
    /// Number of tries per mirror in the web request subclass; two mirrors allow up to four
    /// requests.
    /// </summary>
    protected readonly int MaxAttempts = 2;

    protected List<DownloadListener> listeners = new List<DownloadListener>();

    private string _tmpFile = String.Empty;

    public List<string> URLMirrors { get; protected set; }

    public string CurrentURL { get; protected set; }

    public string Path { get; protected set; }

    /// <summary>
    /// Named on first read from Path plus the current tick count, and fixed after that, so Path
    /// must be set before the first read.
    /// </summary>
    public string TmpFile
    {
        get
        {
            if (string.IsNullOrEmpty(_tmpFile))
            {
                _tmpFile = Path + "_" + DateTime.Now.Ticks;
            }
            return _tmpFile;
        }
    }

    public string DebugDescription { get; protected set; }

    public int Priority { get; protected set; }
    public int Size { get; protected set; }
    public float Progress
    {
        get
        {
            return _progress;
        }
        // Records the byte delta before storing the new value. With Size 1000, moving from 0.2 to
        // 0.5 gives 300; moving backwards gives a negative count.
        protected set
        {
            _BytesSinceLastProgressUpdate = (long)(Size * value - Size * _progress);
            _progress = value;
        }
    }

    public long BytesSinceLastProgressUpdate
    {
        get
        {
            return _BytesSinceLastProgressUpdate;
        }
    }

    public bool downloadOK { get; protected set; }
    public bool fileWriteOK { get; protected set; }

    public string ErrorMessage { get; protected set; }

    public bool Compress { get; protected set; }
    public bool TreatAsText { get; protected set; }

    public int BytesDone
    {
        get
        {
            return (int)(Progress * Size);
        }
    }

    public int BytesRemaining
    {
        get
        {
            return (int)((1 - Progress) * Size);
        }
    }

    public float DownloadTime
    {
        get
        {
            return endTime - startTime;
        }
    }

    void Start()
    {

    }

    /// <summary>
    /// Orders by ascending Priority, so lower values sort first.
    /// </summary>
    public int CompareTo(Download b)
    {
        return Priority.CompareTo(b.Priority);
    }

    /// <summary>
    /// Ignores null and duplicates, so each listener is notified once per event.
    /// </summary>
    public void AddListener(DownloadListener listener)
    {
        if (listener == null)
        {
            return;
        }
        if (listeners.Contains(listener))
        {
            return;
        }
        listeners.Add(listener);
    }

    public void RemoveListener(DownloadListener listener)
    {
        if (listeners.Contains(listener))
        {
            listeners.Remove(listener);
        }
    }

    /// <summary>
    /// Both overloads replace the mirror list and copy the path, priority, description and size
    /// from the resource.
    /// </summary>
    public virtual void ConfigureDownload(string url, Resource r, bool compress = false, bool treatAsText = false)
    {
        URLMirrors = new List<string>();
        URLMirrors.Add(url);
        Path = r.LocalPath;
        Priority = r.downloadPriority;
        DebugDescription = r.DebugDescription;
        Size = r.size;
        Compress = compress;
        TreatAsText = treatAsText;
    }

    public virtual void ConfigureDownload(List<string> urls, Resource r, bool compress = false, bool treatAsText = false)
    {
        URLMirrors = new List<string>();
        URLMirrors.AddRange(urls);
        Path = r.LocalPath;
        Priority = r.downloadPriority;
        DebugDescription = r.DebugDescription;
        Size = r.size;
        Compress = compress;
        TreatAsText = treatAsText;
    }

    public void UpdatePriority(int prio)
    {
        Priority = prio;
    }

    public virtual void StartDownload()
    {
    }

    /// <summary>
    /// Average bytes per second over the last timeWindow seconds.
    /// </summary>
    public virtual float GetDownloadSpeed(float timeWindow)
    {
        return getBytesReceivedInTime(timeWindow) / timeWindow;
    }

    /// <summary>
    /// Walks the packets from newest to oldest and stops at the first one older than the window, so
    /// it relies on packets being appended in arrival order. Example: packets of 500 and 300 bytes
    /// within the last second give 800.
    /// </summary>
    protected int getBytesReceivedInTime(float timeWindow)
    {
        int bytes = 0;
        for (int recentIdx = receivedDataPacketSizes.Count - 1; recentIdx >= 0; recentIdx--)
        {
            if (receivedDataPacketSizes[recentIdx].time < Time.realtimeSinceStartup - timeWindow)
            {
                return bytes;
            }
            bytes += receivedDataPacketSizes[recentIdx].receivedDataLength;
        }
        return bytes;
    }

    protected virtual void Update()
    {
        // Checks at most once a second, and the integer cast treats any speed under one byte per
        // second as zero. Ten zero results in a row, about ten seconds, trigger AbortDownload.
        if (isDownloading && Time.realtimeSinceStartup - timeLastCheckedDownloadSpeed > 1)
        {
            if ((int)GetDownloadSpeed(1) == 0)
            {
                secondsSpeedHasBeenZero++;
            }
            else
            {
                secondsSpeedHasBeenZero = 0;
            }
            if (secondsSpeedHasBeenZero >= 10)
            {
                Debug.LogError("Speed has been zero for over 10 seconds, trying to abort");
                AbortDownload();
            }
            timeLastCheckedDownloadSpeed = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Will only work for web request downloads, data ODR, doesn't support this
    /// </summary>
    public virtual void AbortDownload()
    {
    }

    /// <summary>
    /// Sets Progress first, so a listener reading BytesSinceLastProgressUpdate sees the delta for
    /// this update.
    /// </summary>
    protected virtual void ProgressUpdateCallback(float progress)
    {
        Progress = progress;
        foreach (DownloadListener listener in listeners)
        {
            listener.OnDownloadProgress(this);
        }
    }

    /// <summary>
    /// Removes a leftover temporary file, for example after a failed download or an abort.
    /// </summary>
    void OnDestroy()
    {
        if (File.Exists(TmpFile))
        {
            File.Delete(TmpFile);
        }
    }
}
