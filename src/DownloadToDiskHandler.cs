/*
 * Streams the body of a UnityWebRequest straight to a file instead of memory. It records each
 * chunk's size and arrival time on the owning DownloadUnityWebRequest, and reports progress as a
 * fraction when a listener is subscribed. The file opens in the constructor and closes in
 * CompleteContent or through ReleaseFile.
 */
using System.IO;
using UnityEngine.Networking;

public class DownloadToDiskHandler : DownloadHandlerScript
{
    public delegate void ProgressUpdate(float progress);
    public event ProgressUpdate OnProgressUpdate;

    private FileStream OpenFile;
    private bool isComplete;
    private DownloadUnityWebRequest downloadUnityWebRequest;

    public DownloadToDiskHandler( string filename, DownloadUnityWebRequest download) : base()
    {
        OpenFile = File.OpenWrite(filename);
        BytesDownloaded = 0;
        downloadUnityWebRequest = download;
        isComplete = false;
    }

    /// <summary>
    /// The supplied buffer goes to Unity's base class, which reuses it for incoming chunks.
    /// </summary>
    public DownloadToDiskHandler( string filename, DownloadUnityWebRequest download, byte[] buffer) : base(buffer)
    {
        OpenFile = File.OpenWrite(filename);
        BytesDownloaded = 0;
        downloadUnityWebRequest = download;
        isComplete = false;
    }

    public bool IsComplete
    {
        get { return isComplete; }
    }

    public int ContentLength { get; private set; }
    public int BytesDownloaded { get; private set; }

    public void ReleaseFile()
    {
        if (OpenFile != null)
        {
            OpenFile.Close();
        }
    }

    protected override void ReceiveContentLength(int contentLength)
    {
        ContentLength = contentLength;
        base.ReceiveContentLength(contentLength);
    }

    /// <summary>
    /// Returns null because the bytes are in the file, not held by the handler.
    /// </summary>
    protected override byte[] GetData()
    {
        return null;
    }

    /// <summary>
    /// Returning false for a null or empty chunk tells UnityWebRequest to stop the transfer.
    /// </summary>
    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        if (data == null || data.Length < 1)
        {
            UnityEngine.Debug.Log("LoggingDownloadHandler :: ReceiveData - received a null/empty buffer");
            return false;
        }

        downloadUnityWebRequest.receivedDataPacketSizes.Add(new Download.DownloadPacketSize(dataLength, UnityEngine.Time.realtimeSinceStartup));

        OpenFile.Write(data, 0, dataLength);
        BytesDownloaded += dataLength;
        if (OnProgressUpdate != null)
        {
            // ContentLength stays 0 when no length was received, so progress reports 0 instead of
            // dividing by zero. Otherwise 512 of 2048 bytes reports 0.25.
            if (ContentLength == 0)
            {
                OnProgressUpdate(0);
            }
            else
            {
                OnProgressUpdate((float)BytesDownloaded / (float)ContentLength);
            }
        }

        return true;
    }

    protected override void CompleteContent()
    {
        if (OpenFile != null)
        {
            OpenFile.Close();
        }

        isComplete = true;
    }
}
