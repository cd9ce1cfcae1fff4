/*
 * Downloads one file with System.Net.WebClient in a coroutine, into TmpFile first. It tries each
 * URL mirror in order, up to MaxAttempts times per mirror, until one succeeds. The WebClient
 * events only store their arguments: the coroutine waits for the completion args, and Update turns
 * the latest progress args into a progress callback and a packet-size entry. On success the
 * temporary file moves to Path and may be encrypted in place, then listeners are notified and
 * cleared and the component destroys itself.
 */
using System.Collections;
using System.IO;
using System.Net;
using System.ComponentModel;
using UnityEngine;


public class DownloadWebClient : Download
{
    private WebClient webclient = null;

    private DownloadProgressChangedEventArgs downloadProgress = null;
    private long bytesDoneLast = 0;


    public DownloadWebClient()
    {

    }


    /// <summary>
    /// Does nothing, and notifies no listener, unless UseDLC is enabled in AppSettings.
    /// </summary>
    public override void StartDownload()
	{
		if (AppSettings.Instance.UseDLC )
		{
			StartCoroutine(DownloadFileCo());	
		}
	}

	/// <summary>
	/// After cancelling, the completion args report Cancelled. The coroutine logs this as
	/// "Aborted", deletes the temporary file and counts a failed attempt.
	/// </summary>
	public override void AbortDownload()
	{
		if (webclient != null)
		{
			webclient.CancelAsync();
		}
	}


    /// <summary>
    /// Only the newest progress args since the last frame are kept, but the packet size is a
    /// difference from bytesDoneLast, so skipped events lose no bytes. For example, 4096 bytes
    /// followed by 10240 bytes received records 6144. Setting downloadProgress to null keeps each
    /// args object from being counted twice.
    /// </summary>
    protected override void Update()
    {
        if( downloadProgress != null)
        {
            ProgressUpdateCallback((float)downloadProgress.ProgressPercentage / 100.0f);
            receivedDataPacketSizes.Add( new DownloadPacketSize( (int)(downloadProgress.BytesReceived - bytesDoneLast), Time.realtimeSinceStartup));
            bytesDoneLast = downloadProgress.BytesReceived;
            downloadProgress = null;
        }

        base.Update();
    }

	private IEnumerator DownloadFileCo()
	{
		string PathToTmp = System.IO.Path.GetDirectoryName(TmpFile);
		if (!Directory.Exists(PathToTmp))
		{
			Directory.CreateDirectory(PathToTmp);
		}

		startTime = Time.realtimeSinceStartup;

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

				// Each attempt creates a new client, which is disposed when the attempt ends.
				using (webclient = new WebClient())
				{

					AsyncCompletedEventArgs downloadComplete = null;

					webclient.DownloadFileCompleted += (object sender, AsyncCompletedEventArgs args) => {
                        downloadComplete = args;
                    };


					webclient.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs args) => {
                        downloadProgress = args;
                    };

					webclient.DownloadFileAsync(new System.Uri(CurrentURL), TmpFile);

					timeLastCheckedDownloadSpeed = Time.realtimeSinceStartup;
					secondsSpeedHasBeenZero = 0;
					isDownloading = true;
					// Checked every frame; the coroutine resumes once the completion handler has
					// stored its args.
					yield return new WaitUntil(() => downloadComplete != null);
					isDownloading = false;

                    if ((downloadComplete.Error == null) && (!downloadComplete.Cancelled))
                    {
                        try
                        {
                        string pathDir = System.IO.Path.GetDirectoryName(Path);
										
										
                        if (!System.IO.Directory.Exists(pathDir)) 
                        {
                            System.IO.Directory.CreateDirectory(pathDir);
                        }

                        // Any existing file at Path is deleted first, because File.Move throws
                        // when the destination exists.
                        if (System.IO.File.Exists(Path))
                        {
                            System.IO.File.Delete(Path);
                        }

                        if (System.IO.File.Exists(TmpFile))
                        {
                            System.IO.File.Move(TmpFile, Path);
                        }

                        // When Compress is set, CryptUtils.EncryptFile replaces the moved file
                        // with its encrypted text.
                        if (Compress)
						{
							CryptUtils.EncryptFile(Path);
                        }


                        FileUtils.ConfigureFileForNoBackup(Path);
                        Logger.Log(this, "Wrote " + DebugDescription + " downloaded file to: " + Path);

						endTime = Time.realtimeSinceStartup;
                        }
                        catch (System.Exception e)
                        {
                            Logger.LogError(this, "Could not write: " + DebugDescription + " - " + Path + " error:" + e.Message);
                            // A write failure leaves downloadOK true, so no retry follows and the
                            // outcome is reported as a failed write.
                            fileWriteOK = false;
                        }
                    }
                    else
                    {
                        string errorMessage = downloadComplete.Cancelled ? "Aborted" : downloadComplete.Error.ToString();
                        Logger.LogError(this, DebugDescription + " Download error: " + Path + " error:" + errorMessage);
                        ErrorMessage = errorMessage;
                        // A failed or cancelled attempt deletes any partial temporary file before
                        // the next try.
                        if (System.IO.File.Exists(TmpFile))
                        {
                            System.IO.File.Delete(TmpFile);
                        }
                        downloadOK = false;
                    }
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
			} else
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

        // Waits one frame after notifying listeners, then clears them and destroys this component.
        yield return new WaitForEndOfFrame();

        listeners.Clear();

        
        Destroy(this);
    }
}
