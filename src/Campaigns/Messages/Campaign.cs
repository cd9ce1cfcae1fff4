/*
 * Fetches a campaign's details from a list of server mirrors when the component starts. It then
 * submits a captured texture to that campaign in three requests: begin submission, a JPEG upload
 * to a URL the server returns, and complete submission. Each request runs through a WebClient
 * async call whose completion handler clears a local flag, and a Unity coroutine polls that flag
 * once per frame. The mirror index, the current SubmissionStep and the parsed info response are
 * shared state: the info lookup leaves the index on the mirror that answered, and submission needs
 * that lookup to have succeeded, which DoSubmissionCo checks. XML-serialized message classes at
 * the end describe the server's request and response bodies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

using Campaigns.Messages;

using UnityEngine;

public class Campaign : MonoBehaviour
{
    /// <summary>
    /// Progress and outcome of the info lookup and of a submission. Callers read it through
    /// submissionStep, and the submission callback receives the final value. RetrySubmission means
    /// a network failure happened while another mirror was still left to try.
    /// </summary>
    public enum SubmissionStep
    {
        NoInfo,
        GetInfoStarted,
        GetInfoError,
        GetInfoComplete,
        BeginSubmissionStarted,
        BeginSubmissionError,
        BeginSubmissionComplete,
        ImageUploadStarted,
        ImageUploadError,
        ImageUploadComplete,
        CompleteSubmissionStarted,
        CompleteSubmissionError,
        CompleteSubmissionComplete,
        RetrySubmission
    }

    public string campaignCode;
    public string campaignSecretKey;
    /// <summary>
    /// Set by GetCampaignInfo; its SharedKey and Campaign.Code go into every submission request.
    /// </summary>
    public CampaignInfoResponse infoResponse;
    public int ImageUploadProgressPercentage { get; private set; }

    /// <summary>
    /// Index into the AppSettings campaign URLs. GetCampaignInfo moves it past mirrors that fail
    /// and stops on the one that answered. Submission network failures advance it further, so a
    /// retry uses the next mirror.
    /// </summary>
    private int mirrorIdx;

    public SubmissionStep submissionStep { get; private set; }
    public bool doingSubmission { get; private set; }
    public string DisplayCode { get; private set; }

    /// <summary>
    /// Runs the info lookup once; submissions are refused until it finds an active campaign.
    /// </summary>
    void Start()
    {
        submissionStep = SubmissionStep.NoInfo;
        mirrorIdx = 0;
        StartCoroutine(GetCampaignInfo());
    }

    /// <summary>
    /// Tries each mirror in order, requesting info/{campaignCode}, and stops at the first reply
    /// that parses, reports success and marks the campaign active. A mirror that errors, returns
    /// unparsable XML or reports an inactive campaign moves the index on. If every mirror fails,
    /// the index ends equal to the mirror count and the step stays GetInfoError.
    /// </summary>
    IEnumerator GetCampaignInfo()
    {

        while (mirrorIdx < AppSettings.Instance.GetCampaignURLs().Count &&
               submissionStep != SubmissionStep.GetInfoComplete)
        {
            submissionStep = SubmissionStep.GetInfoStarted;
            Uri url = new Uri(AppSettings.Instance.GetCampaignURLs()[mirrorIdx] + "info/" + campaignCode);
            string resp = null;

            // Cleared by the completion handler. The loop below yields frames until then, which
            // keeps the WebClient alive inside the using block for the whole request.
            bool waiting = true;

            using (WebClient client = new WebClient())
            {
                client.DownloadStringCompleted +=
                    delegate (object sender, DownloadStringCompletedEventArgs e)
                    {
                        if (e.Cancelled || e.Error != null)
                        {
                            Logger.LogError(this, "Get campaign info request cancelled or error: " + e.Error);
                            submissionStep = SubmissionStep.GetInfoError;
                        }
                        else
                        {
                            resp = e.Result;
                        }
                        waiting = false;
                    };

                client.DownloadStringAsync(url);
                Logger.Log(this, "Waiting for campaign info...");

                while (waiting)
                {
                    yield return new WaitForEndOfFrame();
                }

            }

            // resp stays null when the request failed, so parsing is skipped and the next mirror
            // is tried.
            if (submissionStep != SubmissionStep.GetInfoError && resp != null)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(CampaignInfoResponse));
                    // The as cast yields null for an object of another type, which the checks
                    // below handle; an exception is logged together with the raw reply.
                    infoResponse = serializer.Deserialize(new StringReader(resp)) as CampaignInfoResponse;
                }
                catch (Exception e)
                {

                    Logger.LogError(this, "Caught Error Deserializing XML: " + e + "\n" + resp);
                    submissionStep = SubmissionStep.GetInfoError;
                }

                if (infoResponse == null)
                {
                    Logger.LogError(this, "Could not deserialize XML");
                    submissionStep = SubmissionStep.GetInfoError;
                }
                else if (!infoResponse.Success)
                {
                    Logger.LogError(this, "Could not get info response");
                    submissionStep = SubmissionStep.GetInfoError;
                }
                else if (!infoResponse.Campaign.IsActive)
                {
                    Logger.LogError(this, "Campaign is not active");
                    submissionStep = SubmissionStep.GetInfoError;
                }
                else
                {
                    Logger.Log(this, "Ready to submit for campaign " + infoResponse.Campaign.Code);
                    submissionStep = SubmissionStep.GetInfoComplete;
                    ImageUploadProgressPercentage = 0;
                    // Leaves the loop before mirrorIdx++, so the index keeps pointing at the
                    // mirror that answered, and the submission requests then use it.
                    break;
                }
            }
            mirrorIdx++;
        }
    }

    /// <summary>
    /// True only after a parsed, successful info reply whose campaign is marked active; it is also
    /// false while the lookup is still running.
    /// </summary>
    public bool IsCampaignActive()
    {
        if (infoResponse == null)
        {
            return false;
        }

        if (!infoResponse.Success)
        {
            return false;
        }

        return infoResponse.Campaign.IsActive;
    }

    /// <summary>
    /// Starts the submission coroutine and returns at once; the result arrives only through the
    /// callback.
    /// </summary>
    public void DoSubmission(string endUserName, string endUserDescription, Texture2D tex, Action<SubmissionStep> callback)
    {
        StartCoroutine(DoSubmissionCo(endUserName, endUserDescription, tex, callback));
    }

    /// <summary>
    /// Rejects the call without invoking the callback when the campaign is not active or another
    /// submission is running. Otherwise it runs the three-step process. If that ends with
    /// RetrySubmission, it runs once more against the next mirror with a new submission id. The
    /// callback gets the step the last pass ended on, which can still be RetrySubmission.
    /// </summary>
    public IEnumerator DoSubmissionCo(string endUserName, string endUserDescription, Texture2D tex, Action<SubmissionStep> callback = null)
    {
        //do sanity checks
        if (!IsCampaignActive())
        {
            Logger.LogError(this, "Campaign not available for submission");
            yield break;
        }

        if (doingSubmission)
        {
            Logger.LogError(this, "Already in process of doing submission");
            yield break;
        }

        // Blocks overlapping submissions; it is cleared only after both passes finish.
        doingSubmission = true;
        yield return SubmissionProcess(endUserName, endUserDescription, tex);

        if (submissionStep == SubmissionStep.RetrySubmission)
        {
            yield return SubmissionProcess(endUserName, endUserDescription, tex);
        }

        doingSubmission = false;
        if (callback != null)
        {
            callback(submissionStep);
        }
    }

    /// <summary>
    /// Each step sets submissionStep on failure and stops with yield break, so the caller reads the
    /// outcome from that property. A network failure in any of the three requests becomes
    /// RetrySubmission while another mirror remains, and otherwise that step's own error value. XML
    /// errors and errors reported by the server never lead to a retry.
    /// </summary>
    IEnumerator SubmissionProcess(string endUserName, string endUserDescription, Texture2D tex)
    {
        ImageUploadProgressPercentage = 0;
        submissionStep = SubmissionStep.BeginSubmissionStarted;


        if (tex == null)
        {
            Logger.LogError(this, "Cannot submit image. Texture is null");
            submissionStep = SubmissionStep.BeginSubmissionError;
            yield break;

        }

        // A fresh GUID for each pass identifies the submission in the request body, in the token
        // and in the completesubmission URL.
        string id = Guid.NewGuid().ToString();
        // The token is the Base64 form of a SHA-256 hash over the ASCII text
        // #secret$sharedKey%id^, which ties the request to both keys and to this id. A 32-byte
        // hash always encodes to 44 Base64 characters.
        string toHash = string.Format("#{0}${1}%{2}^", campaignSecretKey, infoResponse.SharedKey, id);
        byte[] toHashBytes = Encoding.ASCII.GetBytes(toHash);
        SHA256 mySHA256 = new SHA256Managed();
        byte[] hash = mySHA256.ComputeHash(toHashBytes);

        string token = Convert.ToBase64String(hash);

        // Encodes the texture as JPEG at quality 75; its byte count is declared as DataSize before
        // the bytes are sent in the upload step.
        byte[] imageData = tex.EncodeToJPG(75);

        // The request announces one attachment with code capture. The reply is searched below for
        // an attachment with that code, which carries the upload URL.
        string data = new XElement("Request",
            new XElement("SharedKey", infoResponse.SharedKey),
            new XElement("Token", token),
            new XElement("Submission",
                   new XAttribute("id", id),
                   new XAttribute("campaignCode", infoResponse.Campaign.Code),
                   new XElement("EndUserName", endUserName),
                   new XElement("EndUserDescription", endUserDescription),
                   new XElement("Attachment",
                        new XAttribute("code", "capture"),
                        new XElement("ContentType", "image/jpeg"),
                        new XElement("Width", tex.width),
                        new XElement("Height", tex.height),
                        new XElement("DataSize", imageData.Length)))).ToString();


        Uri url = new Uri(AppSettings.Instance.GetCampaignURLs()[mirrorIdx] + "beginsubmission");
        string resp = null;

        using (WebClient client = new WebClient())
        {
            client.Headers.Add("Content-Type", "text/xml");

            bool waiting = true;

            client.UploadStringCompleted +=
                    delegate (object sender, UploadStringCompletedEventArgs e)
                    {
                        if (e.Cancelled || e.Error != null)
                        {
                            Logger.LogError(this, "Begin submission request cancelled or error");

                            // Count - 1 tests whether a next mirror exists. With three mirrors, a
                            // failure at index 1 moves to index 2 and asks for a retry, while a
                            // failure at index 2 is final.
                            if (mirrorIdx < AppSettings.Instance.GetCampaignURLs().Count - 1)
                            {
                                Logger.Log(this, "Trying another mirror...");
                                mirrorIdx++;
                                submissionStep = SubmissionStep.RetrySubmission;
                            }
                            else
                            {
                                submissionStep = SubmissionStep.BeginSubmissionError;
                            }

                        }
                        else
                        {
                            resp = e.Result;
                        }
                        waiting = false;
                    };

            client.UploadStringAsync(url, data);
            Logger.Log(this, "Waiting for begin submission response...");

            while (waiting)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // resp is null only after a handler error, so that case also stops here.
        if (submissionStep == SubmissionStep.BeginSubmissionError ||
            submissionStep == SubmissionStep.RetrySubmission ||
            resp == null)
        {
            yield break;
        }

        BeginSubmissionResponse beginSubmissionResponse = null;
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(BeginSubmissionResponse));
            beginSubmissionResponse = serializer.Deserialize(new StringReader(resp)) as BeginSubmissionResponse;
        }
        catch (Exception e)
        {
            Logger.LogError(this, "Caught Error Deserializing XML: " + e + "\n" + resp);
            submissionStep = SubmissionStep.BeginSubmissionError;
            yield break;

        }

        if (beginSubmissionResponse == null)
        {
            Logger.LogError(this, "Could not deserialize XML");
            submissionStep = SubmissionStep.BeginSubmissionError;
            yield break;
        }
        else if (!beginSubmissionResponse.Success)
        {
            Logger.LogError(this, "Error in begin submission: " + beginSubmissionResponse.Error);
            submissionStep = SubmissionStep.BeginSubmissionError;
            yield break;
        }

        int numAttachments = beginSubmissionResponse.Submission.Attachments.Count;
        Logger.Log(this, "Submission attachments: " + numAttachments);


        // Only the capture attachment is used; any other attachments in the reply are counted for
        // the log and otherwise ignored.
        SubmissionAttachmentInfo captureData = beginSubmissionResponse.Submission.Attachments.FirstOrDefault(att => att.Code == "capture");
        if (captureData == null)
        {
            Logger.LogError(this, "Could not find attachment info for capture");
            submissionStep = SubmissionStep.BeginSubmissionError;
            yield break;
        }

        // Nothing yields before the next assignment, so an observer polling once per frame sees
        // ImageUploadStarted, not BeginSubmissionComplete.
        submissionStep = SubmissionStep.BeginSubmissionComplete;
        // DisplayCode is kept even if the later steps fail.
        DisplayCode = beginSubmissionResponse.Submission.DisplayCode;

        submissionStep = SubmissionStep.ImageUploadStarted;

        Logger.Log(this, "Upload URL for capture: " + captureData.UploadUrl);

        // The JPEG goes to the UploadUrl the server supplied, not to a mirror. A failure still
        // advances mirrorIdx, so the retry restarts from begin submission on the next mirror.
        using (WebClient client = new WebClient())
        {
            client.Headers.Add("Content-Type", "image/jpeg");

            bool waiting = true;

            client.UploadDataCompleted +=
                    delegate (object sender, UploadDataCompletedEventArgs e)
                    {
                        if (e.Cancelled || e.Error != null)
                        {
                            Logger.LogError(this, "Begin submission request cancelled or error");

                            if (mirrorIdx < AppSettings.Instance.GetCampaignURLs().Count - 1)
                            {
                                Logger.Log(this, "Trying another mirror...");
                                mirrorIdx++;
                                submissionStep = SubmissionStep.RetrySubmission;
                            }
                            else
                            {
                                submissionStep = SubmissionStep.ImageUploadError;
                            }
                        }

                        // A successful upload's response body is not read; only errors are
                        // examined.
                        waiting = false;
                    };

            client.UploadDataAsync(new Uri(captureData.UploadUrl), imageData);
            Logger.Log(this, "Waiting for image upload...");

            while (waiting)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        // RetrySubmission goes back to DoSubmissionCo, which decides whether a second pass runs.
        if (submissionStep == SubmissionStep.ImageUploadError ||
            submissionStep == SubmissionStep.RetrySubmission)
        {
            yield break;
        }
        submissionStep = SubmissionStep.ImageUploadComplete;

        // Completion is posted with an empty body to the same mirror, naming the submission by its
        // GUID.
        url = new Uri(AppSettings.Instance.GetCampaignURLs()[mirrorIdx] + "completesubmission/" + id);
        resp = null;

        using (WebClient client = new WebClient())
        {
            bool waiting = true;


            client.UploadStringCompleted +=
                    delegate (object sender, UploadStringCompletedEventArgs e)
                    {
                        if (e.Cancelled || e.Error != null)
                        {
                            Logger.LogError(this, "Complete submission request cancelled or error");

                            if (mirrorIdx < AppSettings.Instance.GetCampaignURLs().Count - 1)
                            {
                                Logger.Log(this, "Trying another mirror...");
                                mirrorIdx++;
                                submissionStep = SubmissionStep.RetrySubmission;
                            }
                            else
                            {
                                submissionStep = SubmissionStep.CompleteSubmissionError;
                            }
                        }
                        else
                        {
                            resp = e.Result;
                        }
                        waiting = false;
                    };

            client.UploadStringAsync(url, string.Empty);
            Logger.Log(this, "Waiting for complete submission response...");

            while (waiting)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        if (submissionStep == SubmissionStep.CompleteSubmissionError ||
            submissionStep == SubmissionStep.RetrySubmission ||
            resp == null)
        {
            yield break;
        }

        CompleteSubmissionResponse completeSubmissionResponse = null;

        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(CompleteSubmissionResponse));
            completeSubmissionResponse = serializer.Deserialize(new StringReader(resp)) as CompleteSubmissionResponse;
        }
        catch (Exception e)
        {
            Logger.LogError(this, "Caught Error Deserializing XML: " + e + "\n" + resp);
            submissionStep = SubmissionStep.CompleteSubmissionError;
            yield break;
        }

        if (completeSubmissionResponse == null)
        {
            Logger.LogError(this, "Could not deserialize XML");
            submissionStep = SubmissionStep.CompleteSubmissionError;
            yield break;
        }
        else if (!completeSubmissionResponse.Success)
        {
            Logger.LogError(this, "Error in complete submission: " + completeSubmissionResponse.Error);
            submissionStep = SubmissionStep.CompleteSubmissionError;
            yield break;
        }
        else
        {
            Logger.Log(this, "Completed submission!");

            submissionStep = SubmissionStep.CompleteSubmissionComplete;
            yield break;
        }
    }
}

namespace Campaigns.Messages
{
    /// <summary>
    /// An attachment entry from the campaign info reply: code and isRequired are XML attributes,
    /// and the other properties are child elements.
    /// </summary>
    public class CampaignAttachmentInfo
    {
        [XmlAttribute("code")]
        public string Code { get; set; }

        [XmlAttribute("isRequired")]
        public bool IsRequired { get; set; }

        public string ContentType { get; set; }
        public int MaxFileSize { get; set; }
    }

    public class CampaignInfo
    {
        [XmlAttribute("code")]
        public string Code { get; set; }

        [XmlAttribute("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// XmlElement on a list maps repeated Attachment elements directly under the campaign
        /// element, with no wrapping element.
        /// </summary>
        [XmlElement("Attachment")]
        public List<CampaignAttachmentInfo> Attachments { get; set; }
    }

    /// <summary>
    /// Uses the same element names and nesting as the XElement body built in SubmissionProcess.
    /// </summary>
    [XmlRoot("Request")]
    public class BeginSubmissionRequest
    {
        public SubmissionInfo Submission { get; set; }
        public string SharedKey { get; set; }
        public string Token { get; set; }
    }

    /// <summary>
    /// All three reply types share the Response root name. Each reply is read with a serializer for
    /// its own type, so the root name alone does not tell them apart.
    /// </summary>
    [XmlRoot("Response")]
    public class BeginSubmissionResponse
    {
        [XmlAttribute("success")]
        public bool Success { get; set; }
        public string Error { get; set; }
        public SubmissionInfo Submission { get; set; }
    }

    [XmlRoot("Response")]
    public class CampaignInfoResponse
    {
        [XmlAttribute("success")]
        public bool Success { get; set; }

        public string Error { get; set; }

        public CampaignInfo Campaign { get; set; }

        public string SharedKey { get; set; }
    }

    [XmlRoot("Response")]
    public class CompleteSubmissionResponse
    {
        [XmlAttribute("success")]
        public bool Success { get; set; }
        public string Error { get; set; }
    }

    public class SubmissionAttachmentInfo
    {
        [XmlAttribute("code")]
        public string Code { get; set; }

        public string ContentType { get; set; }
        /// <summary>
        /// Nullable, so a missing Width or Height element deserializes as null rather than 0.
        /// </summary>
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int DataSize { get; set; }
        public string UploadUrl { get; set; }
    }

    public class SubmissionInfo
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("campaignCode")]
        public string CampaignCode { get; set; }

        public string EndUserName { get; set; }
        public string EndUserDescription { get; set; }
        public string EndUserLocation { get; set; }
        public string DisplayCode { get; set; }

        /// <summary>
        /// Repeated Attachment elements map directly into this list, the same way as in
        /// CampaignInfo.
        /// </summary>
        [XmlElement("Attachment")]
        public List<SubmissionAttachmentInfo> Attachments { get; set; }
    }
}
