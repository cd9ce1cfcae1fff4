/*
 * Download subclass for ODR resources, keyed by the resource GUID, which serves as both the tag
 * and the file name. A static map links each GUID to its pending component. Update copies the
 * polled progress into Progress every frame. Once the public success or failure flag is set, it
 * notifies every listener once, clears them and destroys the component.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.IO;

public class DownloadODR : Download
{
    private string tag;
    private string odrfile;

    public bool success;
    public bool failure;

    void Start()
    {
        success = false;
        failure = false;
    }

    public override void ConfigureDownload(string url, Resource r, bool compress = false, bool treatAsText = false)
    {
        string guid = r.guid.ToString();
        // A later configuration for the same GUID replaces the earlier entry in the shared map.
        TagODRMap[guid] = this;
        tag = guid;
        odrfile = guid;
        Path = r.LocalPath;
        Priority = r.downloadPriority;
        DebugDescription = r.OwnerPack.name + ":" + r.DebugDescription;
        Size = r.size;
        // Resetting through the setter makes BytesSinceLastProgressUpdate the negative of any
        // earlier progress, which is zero for a fresh component.
        Progress = 0;
    }

    public override void ConfigureDownload(List<string> urls, Resource r, bool compress = false, bool treatAsText = false)
    {
        string guid = r.guid.ToString();
        TagODRMap[guid] = this;
        tag = guid;
        odrfile = guid;
        Path = r.LocalPath;
        Priority = r.downloadPriority;
        DebugDescription = r.OwnerPack.name + ":" + r.DebugDescription;
        Size = r.size;
        Progress = 0;
    }

    public override void StartDownload()
    {

        DownloadAndCopyODR(tag, odrfile, Path);
    }

    static Dictionary<string, DownloadODR> TagODRMap = new Dictionary<string, DownloadODR>();

    void Update()
    {
        if (tag != null && odrfile != null)
        {
            // Sets Progress directly, so this path makes no OnDownloadProgress calls to listeners.
            Progress = (float)GetODRProgress(tag, odrfile);
        }
        if (success)
        {
            // The flag is cleared before notifying, so the report fires once even though Destroy
            // takes effect later.
            success = false;
            foreach (var listener in listeners)
            {
                listener.OnDownloadSuccess(this);
            }
            listeners.Clear();
            Destroy(this);
        }

        if (failure)
        {
            failure = false;
            foreach (var listener in listeners)
            {
                listener.OnDownloadFailure(this);
            }
            listeners.Clear();
            Destroy(this);
        }
    }

    void DownloadAndCopyODR(string tag, string odrfile, string outputfile)
    {
        Debug.LogError("Not Implemented");
    }

    double GetODRProgress(string tag, string odrfile)
    {
        return 0;
    }
}
