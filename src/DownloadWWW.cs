/*
 * Downloads one file through Unity's WWW class in a coroutine. It tries each URL mirror in order,
 * up to MaxAttempts times per mirror, and stops at the first success. While a request runs it
 * polls about every 0.1 seconds, feeding ProgressUpdateCallback and recording byte deltas. A
 * received body is written to Path as plain text, encrypted text or bytes. Then each listener gets
 * success or failure, the list is cleared and the component destroys itself.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using System;


public class DownloadWWW : Download
{
	private WWW www = null;
	private  bool abort;

    public DownloadWWW()
    {

    }

	/// <summary>
	/// Nothing starts, and no listener is called, unless UseDLC is enabled in AppSettings.
	/// </summary>
	public override void StartDownload()
	{
		if (AppSettings.Instance.UseDLC )
		{
			StartCoroutine(DownloadFileCo());	
		}
	}


	/// <summary>
	/// This only sets a flag. The polling loop sees it and exits, and the attempt is then recorded
	/// as failed with "Aborted".
	/// </summary>
	public override void AbortDownload()
	{
		if (www != null )
		{
			abort = true;
		}
	}

	private IEnumerator DownloadFileCo() 
	{
        startTime = Time.realtimeSinceStartup;
		
		// attempt resets to 0 for each mirror, so the worst case is MaxAttempts times the mirror
		// count; for example, 3 attempts and 2 mirrors give up to 6 requests.
		int attempt = 0;
        int mirrorIndex = 0;

        while (mirrorIndex < URLMirrors.Count)
        {
            string URL = URLMirrors[mirrorIndex];
            CurrentURL = URL;

            while (attempt < MaxAttempts)
            {
                // Both flags start true on every attempt; only the failure branches below clear
                // them.
                downloadOK = true;
                fileWriteOK = true;

                Logger.Log(this, "Starting download for: " + URL);

                abort = false;
                timeLastCheckedDownloadSpeed = Time.realtimeSinceStartup;
                secondsSpeedHasBeenZero = 0;
                isDownloading = true;
                www = new WWW(URL);

                // Only the bytes received since the previous poll are recorded, so each packet
                // entry is a delta, not a running total.
                int bytesDoneLast = 0;
                while (!www.isDone && !abort)
                {
                    ProgressUpdateCallback(www.progress);
                    receivedDataPacketSizes.Add(new DownloadPacketSize(www.bytesDownloaded - bytesDoneLast, Time.realtimeSinceStartup));
                    bytesDoneLast = www.bytesDownloaded;

                    // Frames pass until at least 0.1 seconds of real time have elapsed, which
                    // spaces polls the same at any frame rate.
                    float dt = Time.realtimeSinceStartup;
                    while (Time.realtimeSinceStartup - dt < 0.1f)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }

                isDownloading = false;
                if (!abort && www.error == null)
                {
                    // Only write the file if the WWW has loaded it. For some reason when there is an error
                    // trying to download only a text file it will return a 0 length.
                    if (www.text.Length > 0 || www.bytes.Length > 0)
                    {
                        try
                        {
                            string pathDir = System.IO.Path.GetDirectoryName(Path);
                            if (!System.IO.Directory.Exists(pathDir))
                            {
                                System.IO.Directory.CreateDirectory(pathDir);
                            }

                            // Text is saved through CryptUtils.SaveEncryptedString when Compress
                            // is set, otherwise as plain text; non-text content is written as raw
                            // bytes.
                            if (TreatAsText)
                            {
                                if (Compress)
                                {
                                    CryptUtils.SaveEncryptedString(Path, www.text);
                                }
                                else
                                {
                                    File.WriteAllText(Path, www.text);
                                }
                            }
                            else
                            {
                                File.WriteAllBytes(Path, www.bytes);
                            }

                            FileUtils.ConfigureFileForNoBackup(Path);
                            Logger.Log(this, "Wrote " + DebugDescription + " downloaded file to: " + Path);

                        }
                        catch (Exception e)
                        {
                            Logger.LogError(this, "Error writing " + DebugDescription + " file\nURL: " + URL + "\n to: " + Path + ":" + e.ToString());
                            // A write failure leaves downloadOK true, so the loops stop without a
                            // retry and the outcome is reported as a failed write.
                            ErrorMessage = e.ToString();
                            fileWriteOK = false;
                        }
                    }
                    else
                    {
                        // An empty body ends up here and counts as a failed attempt, so it is
                        // retried like a network error.
                        string errorMessage = abort ? "Aborted" : www.error;
                        Logger.LogError(this, "Download error: " + DebugDescription + " file\nURL: " + URL + "\n to: " + Path + " error: " + errorMessage);
                        ErrorMessage = errorMessage;
                        downloadOK = false;
                    }

                }
                else
                {
                    string errorMessage = abort ? "Aborted" : www.error;
                    Logger.LogError(this, "Download error: " + DebugDescription + " file\nURL: " + URL + "\n to: " + Path + " error: " + errorMessage);
                    ErrorMessage = errorMessage;
                    downloadOK = false;
                }


                if (downloadOK)
                {
                    break;
                }
                else
                {
                    attempt++;
                }
            }

            if (downloadOK)
            {
                break;
            }
            else
            {
                mirrorIndex++;
                attempt = 0;
            }
        }
        endTime = Time.realtimeSinceStartup;
        if (downloadOK && fileWriteOK)
        {
            foreach (DownloadListener listener in listeners)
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

            foreach (DownloadListener listener in listeners)
            {
                listener.OnDownloadFailure(this);
            }
        }

        // Waits one frame after notifying listeners, then disposes the request, clears the
        // listeners and destroys this component.
        yield return new WaitForEndOfFrame();

		www.Dispose();
        listeners.Clear();

        Destroy(this);
    }
}
