/*
 * Downloads a resource over HTTP with UnityWebRequest, streaming into the temporary file through a
 * DownloadToDiskHandler and then moving the file to the final path. Mirrors are tried in order,
 * each up to MaxAttempts times, until one returns status 200. A finished file is encrypted when
 * Compress is set and is marked for no backup. Listeners then hear success or failure once, and
 * the component destroys itself, which also removes any leftover temporary file.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class DownloadUnityWebRequest : Download
{
    private DownloadToDiskHandler downloadHandler;

    private UnityWebRequest webRequest;

    /// <summary>
    /// Nothing starts when UseDLC is false, and listeners are then never notified.
    /// </summary>
    public override void StartDownload()
    {
        if (AppSettings.Instance.UseDLC)
        {
            StartCoroutine(DownloadFileCo());
        }
    }

    /// <summary>
    /// Aborting ends the pending request with an error, which counts as a failed attempt and moves
    /// on to the next try or mirror.
    /// </summary>
    public override void AbortDownload()
    {
        if (webRequest != null)
        {
            webRequest.Abort();
        }
    }

    IEnumerator DownloadFileCo()
    {
        string PathToTmp = System.IO.Path.GetDirectoryName(TmpFile);
        if (!System.IO.Directory.Exists(PathToTmp))
        {
            System.IO.Directory.CreateDirectory(PathToTmp);
        }

        startTime = Time.realtimeSinceStartup;

        // attempt resets to 0 for each mirror. An empty mirror list leaves downloadOK at its
        // default of false, so failure is reported.
        int attempt = 0;
        int mirrorIndex = 0;

        while (mirrorIndex < URLMirrors.Count)
        {
            CurrentURL = URLMirrors[mirrorIndex];
            while (attempt < MaxAttempts)
            {
                downloadOK = true;
                fileWriteOK = true;
                Logger.Log(this, "Starting download for: " + CurrentURL);
                using (webRequest = new UnityWebRequest(CurrentURL))
                {
                    // Releases the previous attempt's handler before a new one opens the same
                    // temporary file.
                    if (downloadHandler != null)
                    {
                        downloadHandler.ReleaseFile();
                    }
                    downloadHandler = new DownloadToDiskHandler(TmpFile, this);
                    downloadHandler.OnProgressUpdate += ProgressUpdateCallback;
                    webRequest.downloadHandler = downloadHandler;
                    timeLastCheckedDownloadSpeed = Time.realtimeSinceStartup;
                    secondsSpeedHasBeenZero = 0;
                    // isDownloading covers only the request itself, so the base Update's stall
                    // check runs during the transfer and not during the file moves.
                    isDownloading = true;
                    yield return webRequest.SendWebRequest();
                    isDownloading = false;
                    // Only status 200 counts; any other status, including other 2xx codes, is a
                    // failed attempt.
                    if (webRequest.responseCode == 200 && !webRequest.isNetworkError)
                    {
                        // The handler may still be writing to disk when the request finishes, so
                        // this waits for it before touching the file.
                        if (!downloadHandler.IsComplete)
                        {
                            yield return new WaitUntil(() =>
                           {
                               return downloadHandler.IsComplete;
                           });
                        }

                        try
                        {
                        string PathToFile = System.IO.Path.GetDirectoryName(Path);
                        if (!System.IO.Directory.Exists(PathToFile))
                        {
                            System.IO.Directory.CreateDirectory(PathToFile);
                        }

                        // The existing file is deleted first because File.Move throws when the
                        // destination exists.
                        if (File.Exists(Path))
                        {
                            File.Delete(Path);
                        }

                        if (File.Exists(TmpFile))
                        {
                            File.Move(TmpFile, Path);
                        }

                        if (Compress)
                        {
                            CryptUtils.EncryptFile(Path);
                        }
                        FileUtils.ConfigureFileForNoBackup(Path);
                        Logger.Log(this, "Wrote " + DebugDescription + " downloaded file to: " + Path);
                        endTime = Time.realtimeSinceStartup;
                        }
                        catch (Exception e)
                        {
                            Logger.LogError(this, "Could not write: " + DebugDescription + " - " + Path + " error:" + e.Message);
                            // downloadOK stays true here, so the loops stop and no other mirror is
                            // tried; the write failure is reported to listeners.
                            fileWriteOK = false;
                        }
                    }
                    else
                    {
                        Logger.LogError(this, DebugDescription + " Download error: " + Path + " error:" + webRequest.error);
                        ErrorMessage = webRequest.error;

                        // Deletes the partial file so the next attempt starts with an empty file.
                        if (File.Exists(TmpFile))
                        {
                            File.Delete(TmpFile);
                        }
                        downloadOK = false;
                    }
                }

                if (downloadOK)
                {
                    break;
                }
                attempt++;
            }
            if (downloadOK)
            {
                break;
            }
            mirrorIndex++;
            attempt = 0;
        }

        endTime = Time.realtimeSinceStartup;

        if (downloadOK && fileWriteOK)
        {
            foreach (var listener in listeners)
            {
                listener.OnDownloadSuccess(this);
            }
        }
        else
        {
            if (!downloadOK)
            {
                Logger.LogError(this, "Could not download " + DebugDescription + " - " + Path);
            }
            if (!fileWriteOK)
            {
                Logger.LogError(this, "Could not write: " + DebugDescription + " - " + Path);
            }
            foreach (var listener in listeners)
            {
                listener.OnDownloadFailure(this);
            }
        }

        // Waits until the end of the frame after notifying, then clears the listeners and destroys
        // the component.
        yield return new WaitForEndOfFrame();
        listeners.Clear();
        Destroy(this);
    }
}
