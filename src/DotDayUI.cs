/*
 * Drives a two-tab screen for submitting the page's extracted dot texture to a campaign and
 * browsing past submissions. Start wires the button listeners, parks the submission panel
 * off-screen, and loads saved history from a text file under persistent data. Update reveals the
 * submit button once the campaign reports active. The panel's name and caption fields gate the
 * upload button, and DoUpload runs the campaign's submission coroutine; on success it saves a
 * half-size JPG and appends a record. Every record, loaded or new, gets a list item from
 * SetupUIForRecord, and the records list owns the preview textures freed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class DotDayUI : MonoBehaviour {

    /// <summary>
    /// Found in Start; its DotDayPage supplies both the texture to upload and the remainOnPage flag
    /// that ShowSubmissionScreen drives.
    /// </summary>
    private DotDayScene scene;

    private DotDayUI.Tab selectedTab;

    public GameObject uploadTabButtonGO;
    public GameObject historyTabButtonGO;
    public GameObject uploadTabContentsGO;
    public GameObject historyTabContentsGO;
    public GameObject dotButtonGO;
    public GameObject submitButtonGO;
    public GameObject uploadThanksButtonGO;
    public GameObject tryAgainLaterButtonGO;
    public GameObject blackBackground;

    public Campaign campaign;

    public UITexture dotPreviewUITexture;

    public GameObject submissionScreenGO;
    public GameObject entryGroupGO;
    public GameObject uploadingGroupGO;
    public GameObject successGroupGO;
    public GameObject failureGroupGO;

    /// <summary>
    /// Selects which of the four groups inside the submission panel is visible; it is only changed
    /// through ShowStep.
    /// </summary>
    private Step currentStep;

    public UIInput nameInput;
    /// <summary>
    /// Recomputed by CheckInputs on every edit and read again by OnUploadButtonClicked and
    /// DoUpload.
    /// </summary>
    private bool nameOK;

    public UIInput captionInput;
    private bool captionOK;

    public GameObject uploadButtonGO;

    public GameObject closeSubmissionScreenButtonGO;

    private bool submissionScreenVisible;

    /// <summary>
    /// True from Start until Update first sees the campaign active, after which polling stops.
    /// </summary>
    private bool checkingCampaign;

    // history tab

    private string dotDayPicsPath;
    /// <summary>
    /// Each submission takes four lines: a "SUBMISSION" marker, then name, caption and display
    /// code, exactly as SubmissionRecord.Save writes them.
    /// </summary>
    private string dotDayHistoryFile;

    public GameObject submissionHistoryItemPrefabGO;
    public GameObject submissionHistoryHolderGO;
    public UILabel noDotsUploadedYetLabel;

    /// <summary>
    /// Holds loaded and newly saved submissions; SelectTab reads its count for the empty-state
    /// label, and OnDestroy frees each preview texture.
    /// </summary>
    private List<SubmissionRecord> records = new List<SubmissionRecord>();

    private void Start() {

        // The folder holds the history file plus one JPG per submission named by its display code;
        // it is created if absent and marked no-backup.
        dotDayPicsPath = Path.Combine(Application.persistentDataPath, "DotDay");
        System.IO.Directory.CreateDirectory(dotDayPicsPath);
        FileUtils.ConfigureFileForNoBackup(dotDayPicsPath);

        dotDayHistoryFile = Path.Combine(dotDayPicsPath, "history.txt");

        scene = FindObjectOfType<DotDayScene>();

        UIEventListener.Get(uploadTabButtonGO).onClick += OnUploadTabButtonClicked;
        UIEventListener.Get(historyTabButtonGO).onClick += OnHistoryTabButtonClicked;
        UIEventListener.Get(dotButtonGO).onClick += OnDotButtonClicked;
        UIEventListener.Get(submitButtonGO).onClick += OnSubmitButtonClicked;
        UIEventListener.Get(uploadButtonGO).onClick += OnUploadButtonClicked;
        UIEventListener.Get(closeSubmissionScreenButtonGO).onClick += OnCloseSubmissionScreenButtonClicked;
        UIEventListener.Get(uploadThanksButtonGO).onClick += OnThanksButtonClicked;
        UIEventListener.Get(tryAgainLaterButtonGO).onClick += OnTryAgainLaterButtonClicked;
        UIEventListener.Get(blackBackground).onClick += OnBackgroundClicked;

        // With quick set, the panel is placed off-screen without a tween, so it does not visibly
        // slide away when the screen opens.
        ShowSubmissionScreen(false, true);

        // If the page is missing the preview stays blank, and DoUpload later refuses to upload.
        if (scene.DotDayPage != null) {
            dotPreviewUITexture.mainTexture = scene.DotDayPage.ExtractedTexture;
        }

        ShowStep(Step.Entry);

        // Run once so the upload button's enabled state matches the fields' initial values before
        // any edit.
        CheckInputs();

        // Submit stays hidden until Update sees the campaign active.
        NGUITools.SetActive(submitButtonGO, false);

        checkingCampaign = true;

        SelectTab(Tab.Upload);

        // Clears whatever children the holder starts with before LoadSubmissionHistory adds one
        // item per stored record.
        Utility.DestroyAllChildren(submissionHistoryHolderGO.transform);

        LoadSubmissionHistory();
    }

    private void Update() {

        // Once the first active reading clears the flag, the button is never hidden again by this
        // class.
        if (checkingCampaign && campaign.IsCampaignActive()) {
            NGUITools.SetActive(submitButtonGO, true);
            checkingCampaign = false;
        }

    }

    // C O N T R O L S

    private void EnableTabButton(GameObject g, bool e) {
        // The selected tab gets a light, mostly opaque image with dark text; the unselected one
        // gets a grey, translucent image with near-white text.
        var image = g.GetComponentInChildren<UITexture>();
        image.color = e ? new Color32(255, 255, 255, 200) : new Color32(150, 150, 150, 150);

        var text = g.GetComponentInChildren<UILabel>();
        text.color = e ? new Color32(60, 60, 60, 255) : new Color32(240, 240, 240, 255);
    }

    private void SelectTab(Tab t) {

        selectedTab = t;

        EnableTabButton(uploadTabButtonGO, selectedTab == Tab.Upload);
        EnableTabButton(historyTabButtonGO, selectedTab == Tab.History);

        NGUITools.SetActive(uploadTabContentsGO, selectedTab == Tab.Upload);
        NGUITools.SetActive(historyTabContentsGO, selectedTab == Tab.History);

        // Evaluated only when a tab is selected, so the label reflects the record count at that
        // moment.
        NGUITools.SetActive(noDotsUploadedYetLabel.gameObject, records.Count == 0);
    }

    private void OnUploadTabButtonClicked(GameObject sender) {
        SelectTab(Tab.Upload);
    }

    private void OnHistoryTabButtonClicked(GameObject sender) {
        SelectTab(Tab.History);
    }

    // U P L O A D  T A B

    private void OnDotButtonClicked(GameObject sender) {
        scene.CycleDotEffect();
    }

    private void OnSubmitButtonClicked(GameObject sender) {
        ShowSubmissionScreen(true);
    }

    private void OnUploadButtonClicked(GameObject sender) {

        // CheckInputs already disables the button when a field is blank; this guard covers any
        // click that still reaches the handler.
        if (!nameOK || !captionOK) {
            return;
        }
        StartCoroutine(DoUpload());
    }

    private void OnCloseSubmissionScreenButtonClicked(GameObject sender) {
        ShowSubmissionScreen(false);
    }

    private void OnBackgroundClicked(GameObject sender) {
        ShowSubmissionScreen(false);
    }

    private void OnThanksButtonClicked(GameObject sender) {
        ShowSubmissionScreen(false);
    }

    private void OnTryAgainLaterButtonClicked(GameObject sender) {
        // Unlike the thanks handler, this also resets the panel to the entry form for its next
        // opening.
        ShowSubmissionScreen(false);
        ShowStep(Step.Entry);
    }

    /// <summary>
    /// Moves the panel between the origin and (-1200, 0, 0) tilted 20° about Z. The black
    /// backdrop's collider is enabled only while the panel is shown, so clicking it closes the
    /// panel. Quick sets everything instantly; otherwise the position and rotation ease over 0.5 s
    /// and the backdrop fades to 0.5 or 0 alpha in 0.25 s.
    /// </summary>
    private void ShowSubmissionScreen(bool show, bool quick=false) {

        if (scene.DotDayPage != null) {
            // Ties the page's remainOnPage flag to the panel's visibility on every open and close.
            scene.DotDayPage.remainOnPage = show;
            scene.DotDayPage.resetRemainOnPageWhenTrackingFound = false;
        }

        submissionScreenVisible = show;

        if (quick) {

            submissionScreenGO.transform.localPosition = show ? Vector3.zero : new Vector3(-1200, 0, 0);
            submissionScreenGO.transform.localRotation = show ? Quaternion.identity : Quaternion.Euler(0, 0, 20);

            blackBackground.GetComponent<Collider>().enabled = show;
            blackBackground.GetComponent<UITexture>().alpha = show ? 0.5f : 0f;

        } else {

            float animTime = 0.5f;

            TweenPosition tp = TweenPosition.Begin(submissionScreenGO, animTime, show ? Vector3.zero : new Vector3(-1200, 0, 0));
            tp.method = UITweener.Method.EaseInOut;

            TweenRotation tr = TweenRotation.Begin(submissionScreenGO, animTime, show ? Quaternion.identity : Quaternion.Euler(0, 0, 20));
            tr.method = UITweener.Method.EaseInOut;
            

            blackBackground.GetComponent<Collider>().enabled = show;
            TweenAlpha.Begin(blackBackground, 0.25f, show ? 0.5f : 0f, 0f);

        }
    }

    /// <summary>
    /// Both change handlers call CheckInputs, so editing either field re-evaluates both flags and
    /// the button.
    /// </summary>
    public void OnNameChanged() {
        CheckInputs();
    }

    public void OnCaptionChanged() {
        CheckInputs();
    }


    private void CheckInputs() {

        nameOK = true;
        // Trim makes whitespace-only input count as empty, so "   " fails. The untrimmed value is
        // what DoUpload sends.
        if (nameInput.value.Trim() == string.Empty) {
            nameOK = false;
        }

        captionOK = true;
        if (captionInput.value.Trim() == string.Empty) {
            captionOK = false;
        }

        bool all = nameOK && captionOK;
        uploadButtonGO.GetComponent<UIButton>().isEnabled = all;

    }

    private void ShowStep(Step s) {

        currentStep = s;

        NGUITools.SetActive(entryGroupGO, currentStep == Step.Entry);
        NGUITools.SetActive(uploadingGroupGO, currentStep == Step.Uploading);
        NGUITools.SetActive(successGroupGO, currentStep == Step.Success);
        NGUITools.SetActive(failureGroupGO, currentStep == Step.Failure);

    }

    /// <summary>
    /// Re-checks the fields, the page and its texture, logging and stopping without changing step
    /// if any is missing. Otherwise it shows Uploading, waits for the campaign coroutine, then
    /// reads campaign.submissionStep: only CompleteSubmissionComplete counts as success, and every
    /// other step shows Failure.
    /// </summary>
    private IEnumerator DoUpload() {

        if (!nameOK || !captionOK) {
            Logger.LogError(this, "Name or Caption not set");
            yield break;
        }

        if (scene.DotDayPage == null) {
            Logger.LogError(this, "Do not have reference to Dot Day page");
            yield break;
        }

        if (scene.DotDayPage.ExtractedTexture == null) {
            Logger.LogError(this, "Do not have reference to Dot Day page texture");
            yield break;
        }

        ShowStep(Step.Uploading);
        yield return StartCoroutine(campaign.DoSubmissionCo(nameInput.value, captionInput.value, scene.DotDayPage.ExtractedTexture));

        if (campaign.submissionStep == Campaign.SubmissionStep.CompleteSubmissionComplete) {
            ShowStep(Step.Success);

            // Read after the coroutine finishes. The same code names the saved JPG, the history
            // record and the analytics label.
            string dc = campaign.DisplayCode;

            SaveSubmissionToHistory(nameInput.value, captionInput.value, dc);

            AnalyticsManager.Instance.RecordGoogleAnalyticsEvent("DotDay", "UploadSuccess", dc, 0);
        } else {

            ShowStep(Step.Failure);
            // The failure label is the name of whichever step the campaign ended on.
            AnalyticsManager.Instance.RecordGoogleAnalyticsEvent("DotDay", "UploadError", campaign.submissionStep.ToString(), 0);
        }
    }


    // H I S T O R Y  T A B

    private void LoadSubmissionHistory() {

        // With no file, nothing was ever saved and records stays empty.
        if (!File.Exists(dotDayHistoryFile)) {
            return;
        }

        var sr = new StringReader(File.ReadAllText(dotDayHistoryFile));

        string line = sr.ReadLine();

        while (line != null) {

            // Lines other than the marker are skipped. After a marker, the next three lines become
            // name, caption and code; ReadLine yields null past the end, so a truncated block
            // gives null fields.
            if (line == "SUBMISSION") {

                var sub = new SubmissionRecord(sr.ReadLine(), sr.ReadLine(), sr.ReadLine());

                // The item is built asynchronously because its preview loads through WWW, but the
                // record is added immediately, so the count is correct before items appear.
                StartCoroutine(SetupUIForRecord(sub));

                records.Add(sub);
            }

            line = sr.ReadLine();
        }
    }

    /// <summary>
    /// Writes a half-size JPG at quality 75 named by the display code, with integer halving:
    /// 1024x1023 becomes 512x511. It then frees the scaled copy, builds the list item, appends the
    /// record to the history file, and marks both files no-backup.
    /// </summary>
    private void SaveSubmissionToHistory(string name, string caption, string dc) {

        string filename = Path.Combine(dotDayPicsPath, dc + ".jpg");

        // WE SAVE A COPY THAT IS SMALLER TO CONSERVE DISK SPACE, INSTEAD OF THE ACTUAL TEXTURE FROM THE SUBMISSION, WHICH IS BIGGER.

        Texture2D t = scene.DotDayPage.ExtractedTexture;
        Texture2D p = TextureScaler.scaled(t, t.width / 2, t.height / 2, FilterMode.Trilinear);

        // The JPG must exist before SetupUIForRecord starts, because that coroutine loads this
        // file as the item's preview.
        File.WriteAllBytes(filename, p.EncodeToJPG(75));
        FileUtils.ConfigureFileForNoBackup(filename);

        // we can destroy (get rid of ) the smaller one right here because its already on the disk.
        Destroy(p);


        var sub = new SubmissionRecord(name, caption, dc);

        StartCoroutine(SetupUIForRecord(sub));

        records.Add(sub);


        // Each Save block ends with a newline, so appended records stay on separate lines for
        // LoadSubmissionHistory.
        File.AppendAllText(dotDayHistoryFile, sub.Save());

        FileUtils.ConfigureFileForNoBackup(dotDayHistoryFile);
    }

    private IEnumerator SetupUIForRecord(SubmissionRecord record) {

        // Frees an earlier preview if the same record is set up again.
        if (record.previewTexture != null) {
            Destroy(record.previewTexture);
        }

        string imageFilename = Path.Combine(dotDayPicsPath, record.displayCode + ".jpg");

        WWW www = new WWW("file://" + imageFilename);
        yield return www;
        if (www.error != null) {
            Logger.LogError(this, "Could not load preview texture: " + imageFilename);
        }
        else {
            record.previewTexture = www.textureNonReadable;
        }
        www.Dispose();

        record.submissionItemGO = NGUITools.AddChild(submissionHistoryHolderGO, submissionHistoryItemPrefabGO);

        var si = record.submissionItemGO.GetComponent<DotDaySubmissionItem>();
        si.nameLabel.text = record.name;
        si.captionLabel.text = record.caption;
        si.codeLabel.text = record.displayCode;
        // The item keeps the code so its own button can request the online view.
        si.submissionCode = record.displayCode;
        si.dotTexture.mainTexture = record.previewTexture;



        // The grid lays its children out again on its next update, so the new item takes its slot.
        submissionHistoryHolderGO.GetComponent<UIGrid>().repositionNow = true;
    }

    /// <summary>
    /// One history entry; Save emits exactly the four-line block that LoadSubmissionHistory parses.
    /// </summary>
    private class SubmissionRecord {

        public string name;
        public string caption;
        public string displayCode;

        public Texture2D previewTexture;

        public GameObject submissionItemGO;

        public SubmissionRecord(string n, string c, string dc) {
            name = n;
            caption = c;
            displayCode = dc;
        }

        public string Save() {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SUBMISSION");
            sb.AppendLine(name);
            sb.AppendLine(caption);
            sb.AppendLine(displayCode);
            return sb.ToString();
        }
    }

    private void OnDestroy() {

        foreach (var r in records) {
            Destroy(r.previewTexture);
        }
    }

    /// <summary>
    /// The [CODE] placeholder is replaced with the submission's display code.
    /// </summary>
    public string viewOnlineURL = "http://www.colorbook.example/dotday/[CODE]";

    /// <summary>
    /// The browser opens only from inside the parental gate's callback when it reports success; a
    /// failed gate just logs.
    /// </summary>
    public void ViewSubmissionOnline(string code) {

        Logger.Log(this, "Attempting to view submission online");

        UIController.Instance.ShowParentalGate(ParentalGatePanel.GatedAccessType.ExternalSite, delegate (bool success) {
            if (success) {
                string url = viewOnlineURL.Replace("[CODE]", code);
                Application.OpenURL(url);
            }
            else {
                Logger.Log(this, "Parental Gate NOT passed");
            }
        });

    }

    private enum Step {
        Entry,
        Uploading,
        Success,
        Failure
    }

    private enum Tab {
        Upload,
        History
    }
}
