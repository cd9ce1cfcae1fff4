/*
 * Drives a two-tab screen for uploading a captured carving texture and browsing past submissions.
 * Submitting slides in a panel whose groups show the entry, uploading, success or failure step.
 * The upload coroutine waits on the campaign's submission; on success it saves a half-size JPEG
 * and appends a record to a text history file. At start the history file is read back, and each
 * record gets a list item whose preview loads asynchronously from disk. The submit button stays
 * hidden until the campaign reports it is active.
 */
using UnityEngine.UI;
using System.IO;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PumpkinCarvingUI : MonoBehaviour
{
	
	/// <summary>
	/// Found by code in Start and may be null. In that case the preview, the upload and the
	/// remain-on-page handling are all skipped.
	/// </summary>
	ColARPage pumpkinCarvingPage;

	enum Tab
	{
		Upload,
		History
	}

	enum Step
	{
		Entry,
		Uploading,
		Success,
		Failure
	}

	Tab selectedTab;
	
	[Header( "Tabs" )]
	public GameObject uploadTabButtonGO;
	public GameObject uploadTabContentsGO;
	public GameObject historyTabButtonGO;
	public GameObject historyTabContentsGO;

	[Header( "Submission" )]
	public GameObject submitButtonGO;
	public GameObject uploadThanksButtonGO;
	public GameObject tryAgainLaterButtonGO;
	
	public GameObject blackBackground;
	
	public Campaign campaign;
	
	public UITexture carvingPreviewUITexture;

	public GameObject submissionScreenGO;
	
	public GameObject entryGroupGO;
	public GameObject uploadingGroupGO;
	public GameObject successGroupGO;
	public GameObject failureGroupGO;
	/// <summary>
	/// Records which of the four groups in the submission panel is visible; it is set only through
	/// ShowStep.
	/// </summary>
	Step currentStep;
	
	public UIInput nameInput;
	/// <summary>
	/// Kept current by CheckInputs. Both this and captionOK must be true for an upload to start.
	/// </summary>
	bool nameOK = false;
	public UIInput captionInput;
	bool captionOK = false;
	
	public GameObject uploadButtonGO;

	public GameObject closeSubmissionScreenButtonGO;
	
	bool submissionScreenVisible = false;
	/// <summary>
	/// True until Update first sees the campaign active; after that the check stops running.
	/// </summary>
	bool checkingCampaign;
	
	/// <summary>
	/// Set in Start. The folder under the persistent data path holds one JPEG per display code plus
	/// history.txt.
	/// </summary>
	string pumpkinCarvingPicsPath;
	string pumpkinCarvingHistoryFile;
	
	public GameObject submissionHistoryItemPrefabGO;
	public GameObject submissionHistoryHolderGO;
	
	public UILabel noPumpkinsUploadedYetLabel;

	/// <summary>
	/// ViewSubmissionOnline replaces [CODE] with a submission's display code.
	/// </summary>
	public string viewOnlineURL = "http://www.pumpkin-gallery.example/halloween/[CODE]";

	/// <summary>
	/// One entry per history item, whether loaded at start or newly saved. Its count decides
	/// whether the empty-history label shows, and OnDestroy frees the entries' preview textures.
	/// </summary>
	List<SubmissionRecord> records = new List<SubmissionRecord>();

	void Start()
	{
		pumpkinCarvingPicsPath = Path.Combine( Application.persistentDataPath, "PumpkinCarving" );
		// CreateDirectory does nothing if the folder already exists, so running it on every start
		// is harmless.
		Directory.CreateDirectory( pumpkinCarvingPicsPath );
		FileUtils.ConfigureFileForNoBackup( pumpkinCarvingPicsPath );
		pumpkinCarvingHistoryFile = Path.Combine( pumpkinCarvingPicsPath, "history.txt" );
	
		pumpkinCarvingPage = ColARManager.Instance.FindPageByCode("pumpkincarving") as ColARPage;
		
		UIEventListener.Get( uploadTabButtonGO ).onClick += OnUploadTabButtonClicked;
		UIEventListener.Get( historyTabButtonGO ).onClick += OnHistoryTabButtonClicked;
		
		UIEventListener.Get( submitButtonGO ).onClick += OnSubmitButtonClicked;
		
		UIEventListener.Get( uploadButtonGO ).onClick += OnUploadButtonClicked;
		
		UIEventListener.Get( closeSubmissionScreenButtonGO ).onClick += OnCloseSubmissionScreenButtonClicked;
		UIEventListener.Get( uploadThanksButtonGO ).onClick += OnThanksButtonClicked;
		UIEventListener.Get( tryAgainLaterButtonGO ).onClick += OnTryAgainLaterButtonClicked;
		
		UIEventListener.Get( blackBackground).onClick += OnBackgroundClicked;
		
		// With quick set, the panel snaps off-screen instead of tweening away when the screen
		// opens.
		ShowSubmissionScreen( false, true );

		if( pumpkinCarvingPage != null )
			carvingPreviewUITexture.mainTexture = pumpkinCarvingPage.ExtractedTexture;

		if( pumpkinCarvingPage != null )
			Debug.Log( pumpkinCarvingPage.ExtractedTexture );
		
		ShowStep( Step.Entry );
	
		CheckInputs();
		
		// Hidden here; Update shows it once the campaign is active.
		NGUITools.SetActive( submitButtonGO, false );
		checkingCampaign = true;
		
		SelectTab(Tab.Upload);
		
		// Clears any items under the holder before the list is rebuilt from history.
		Utility.DestroyAllChildren( submissionHistoryHolderGO.transform );
		LoadSubmissionHistory();
		
		
	}
	
	void Update()
	{
		if( checkingCampaign && campaign.IsCampaignActive() )
		{
			NGUITools.SetActive( submitButtonGO, true );
			checkingCampaign = false;
		}
		
	}
	
	/// <summary>
	/// A selected tab gets a brighter, more opaque icon and dark text. An unselected tab gets a
	/// grey, translucent icon and light text.
	/// </summary>
	void EnableTabButton( GameObject g, bool e )
	{
		UITexture t = g.GetComponentInChildren<UITexture>();
		t.color = e ? new Color32( 255, 255, 255, 200 ) : new Color32( 150, 150, 150, 150 );
		
		UILabel l = g.GetComponentInChildren<UILabel>();
		l.color = e ? new Color32( 60, 60, 60, 255 ): new Color32( 240, 240, 240, 255 );;
	}
	
	void SelectTab( Tab t )
	{
		this.selectedTab = t;

		EnableTabButton( uploadTabButtonGO, this.selectedTab == Tab.Upload );
		EnableTabButton( historyTabButtonGO, this.selectedTab == Tab.History );

		NGUITools.SetActive( this.uploadTabContentsGO, this.selectedTab == Tab.Upload );
		NGUITools.SetActive( this.historyTabContentsGO, this.selectedTab == Tab.History );
		
		// The label reflects records.Count at the moment of this call, so it changes only on the
		// next SelectTab.
		NGUITools.SetActive( this.noPumpkinsUploadedYetLabel.gameObject, records.Count == 0 );
		
	}


	void OnUploadTabButtonClicked( GameObject sender )
	{
		SelectTab( Tab.Upload );
	} // OnUploadTabButtonClicked

	
	
	void OnHistoryTabButtonClicked( GameObject sender )
	{
		SelectTab( Tab.History );
	} // OnHistoryTabButtonClicked
	
	void OnSubmitButtonClicked( GameObject sender )
	{
		ShowSubmissionScreen( true );
	}
	
	void OnUploadButtonClicked( GameObject sender )
	{
		// CheckInputs also disables the button whenever either field is blank, and DoUpload
		// repeats this check.
		if( !nameOK || !captionOK )
			 return;
			 
		StartCoroutine(  DoUpload() );
	}
	
	void OnCloseSubmissionScreenButtonClicked( GameObject sender )
	{
		ShowSubmissionScreen( false );
	}

	void OnBackgroundClicked( GameObject sender )
	{
		ShowSubmissionScreen( false );
	}
	
	void OnThanksButtonClicked( GameObject sender )
	{
		ShowSubmissionScreen( false );
	}
	
	void OnTryAgainLaterButtonClicked( GameObject sender )
	{
		ShowSubmissionScreen(false);

		// After a failure, this returns the panel to the entry step for the next attempt.
		ShowStep( Step.Entry );
	}
	
	/// <summary>
	/// Showing moves the panel to its origin, fades the background to half alpha and enables the
	/// background collider, so tapping outside the panel closes it. Hiding moves the panel 1200
	/// units left, tilts it 20 degrees, and makes the background clear and unclickable. With quick
	/// set the change is immediate; otherwise it runs over 0.5 s with a 0.25 s fade.
	/// </summary>
	void ShowSubmissionScreen( bool show, bool quick = false )
	{
		if( pumpkinCarvingPage != null )
		{
			pumpkinCarvingPage.remainOnPage = show;
			pumpkinCarvingPage.resetRemainOnPageWhenTrackingFound = false;
		}
		
		submissionScreenVisible = show;
		
		if( quick )
		{
			submissionScreenGO.transform.localPosition	= show ? Vector3.zero : new Vector3( -1200, 0, 0 );
			submissionScreenGO.transform.localRotation	= show ? Quaternion.identity : Quaternion.Euler( 0, 0, 20 );
			blackBackground.GetComponent<Collider>().enabled		= show;
			blackBackground.GetComponent<UITexture>().alpha				= show ? 0.5f : 0;
		}
		else
		{
		
			float d = 0.5f;
			
			TweenPosition tp =TweenPosition.Begin( submissionScreenGO, d, show ? Vector3.zero : new Vector3( -1200, 0, 0 ) );
			tp.method = UITweener.Method.EaseInOut;
			
			TweenRotation tr = TweenRotation.Begin( submissionScreenGO, d,show ? Quaternion.identity : Quaternion.Euler( 0, 0, 20 ) );
			tr.method = UITweener.Method.EaseInOut;
			
			blackBackground.GetComponent<Collider>().enabled			= show;
			TweenAlpha.Begin( blackBackground, 0.25f, show ? 0.5f : 0 );
		}
	}
	
	public void OnNameChanged()
	{
		CheckInputs();
	}
	
	public void OnCaptionChanged()
	{
		CheckInputs();
	}
	
	/// <summary>
	/// Whitespace-only text counts as empty, so "  " fails. The upload button is enabled only when
	/// both fields pass.
	/// </summary>
	void CheckInputs()
	{
		nameOK = true;
		
		if( nameInput.value.Trim() == string.Empty )
		{
			Debug.Log( "Name not ok:" + nameInput.value );
			nameOK = false;
		}
		
		captionOK = true;
		
		if( captionInput.value.Trim() == string.Empty )
		{
			Debug.Log( "Caption not ok: " + captionInput.value );
			captionOK = false;
		}
		
		bool uploadOK = nameOK && captionOK;
		
		uploadButtonGO.GetComponent<UIButton>().isEnabled = uploadOK;
		
	}
	
	void ShowStep( Step s )
	{
		currentStep = s;
		
		NGUITools.SetActive( entryGroupGO, currentStep == Step.Entry );
		NGUITools.SetActive( uploadingGroupGO, currentStep == Step.Uploading );
		NGUITools.SetActive( successGroupGO, currentStep == Step.Success );
		NGUITools.SetActive( failureGroupGO, currentStep == Step.Failure );
	}
	
	/// <summary>
	/// Re-checks the fields and the page texture, shows the uploading step, then yields until the
	/// campaign submission coroutine finishes. Success is judged only by submissionStep equalling
	/// CompleteSubmissionComplete. Any other step shows the failure group and records the step's
	/// name.
	/// </summary>
	IEnumerator DoUpload()
	{
		if( !nameOK || !captionOK )
		{
			Logger.LogError( this, "Name or Caption not set" );
			yield break;
		}
		
		if( pumpkinCarvingPage == null )
		{
			Logger.LogError( this, "Do not have reference to Dot Day page" );
			yield break;
		}
			
		if( pumpkinCarvingPage.ExtractedTexture == null )
		{
			Logger.LogError( this, "Do not have reference to Dot Day page texture");
			yield break;
		}
		
		
		ShowStep( Step.Uploading );
		yield return StartCoroutine( campaign.DoSubmissionCo( nameInput.value, captionInput.value, pumpkinCarvingPage.ExtractedTexture ) );
		
		if( campaign.submissionStep == Campaign.SubmissionStep.CompleteSubmissionComplete )
		{
			ShowStep( Step.Success );
			
			// The display code is read after the submission completes. It keys both the saved JPEG
			// and the history entry.
			string dc = campaign.DisplayCode;
			SaveSubmissionToHistory( nameInput.value, captionInput.value, dc );
			AnalyticsManager.Instance.RecordGoogleAnalyticsEvent( "PumpkinCarving", "UploadSuccess", dc);
		}
		else
		{
			ShowStep( Step.Failure );
			AnalyticsManager.Instance.RecordGoogleAnalyticsEvent( "PumpkinCarving", "UploadError", campaign.submissionStep.ToString() );
		}
		
	}
	
	/// <summary>
	/// Reads history.txt as four-line blocks: a SUBMISSION marker followed by name, caption and
	/// display code, the same layout SubmissionRecord.Save writes. Lines outside a block are
	/// skipped. In a truncated final block, missing fields become null because ReadLine returns
	/// null at the end.
	/// </summary>
	void LoadSubmissionHistory()
	{
		if( !File.Exists( pumpkinCarvingHistoryFile ) )
			return;
			
		string historyText = File.ReadAllText( pumpkinCarvingHistoryFile );
		
		StringReader reader = new StringReader( historyText );
		
		string line = reader.ReadLine();
		
		while( line != null )
		{
			if( line == "SUBMISSION" )
			{
				// C# evaluates arguments left to right, so the three reads yield name, caption and
				// code in that order.
				SubmissionRecord record = new SubmissionRecord(                 reader.ReadLine(), reader.ReadLine(), reader.ReadLine() );
			
				// The list item is added only once the coroutine's image load finishes, not here.
				StartCoroutine( SetupUIForRecord( record ) );
				
				records.Add( record );
			}
			
			line = reader.ReadLine();
		}
		
	}
	
	
	
	/// <summary>
	/// Writes the current page texture at half width and height as a quality-75 JPEG named after
	/// the display code; for example, 1024x768 becomes 512x384 in CODE.jpg. It then creates the
	/// record's list item and appends the record to the history file.
	/// </summary>
	void SaveSubmissionToHistory( string name, string caption, string dc )
	{
		
		string imageFilename = Path.Combine( pumpkinCarvingPicsPath, dc + ".jpg" );
		
		Texture2D t = pumpkinCarvingPage.ExtractedTexture;
		Texture2D smallerTexture = TextureScaler.scaled( t, t.width/2, t.height/2, FilterMode.Trilinear );
		byte[] jpgData= smallerTexture.EncodeToJPG( 75 );
		File.WriteAllBytes( imageFilename, jpgData );
		FileUtils.ConfigureFileForNoBackup( imageFilename );
		// The scaled copy is needed only for encoding, so it is destroyed straight after.
		Destroy( smallerTexture );
		
		
		SubmissionRecord record = new SubmissionRecord( name, caption, dc );
		
		// The JPEG must be written before this starts, because the coroutine loads the item's
		// preview from that file.
		StartCoroutine( SetupUIForRecord( record ) );

		records.Add( record );
		
		// The record is appended rather than the file rewritten, so earlier submissions are kept;
		// each call adds one four-line block.
		File.AppendAllText( pumpkinCarvingHistoryFile, record.Save() );
		FileUtils.ConfigureFileForNoBackup( pumpkinCarvingHistoryFile );
	}
	
	

	
	/// <summary>
	/// In-memory form of one history entry. Save writes the block that LoadSubmissionHistory
	/// parses, so the field order must match in both.
	/// </summary>
	class SubmissionRecord
	{
		public string name;
		public string caption;
		public string displayCode;
		public Texture2D previewTexture;
		
		public GameObject submissionItemGO;
				
		public SubmissionRecord( string n, string c, string dc )
		{
			name = n;
			caption = c;
			displayCode = dc;
		}
		
		public string Save()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			
			result.AppendLine( "SUBMISSION" );
			result.AppendLine( name );
			result.AppendLine( caption );
			result.AppendLine( displayCode );
			
			return result.ToString();
		}
	}

	
	/// <summary>
	/// Frees any earlier preview, loads the JPEG for the record's code through a file URL, then
	/// adds a list item under the holder and fills its labels and image. If the load fails, the
	/// item is still created, with a null texture. Setting repositionNow makes the grid lay out the
	/// new item.
	/// </summary>
	IEnumerator SetupUIForRecord( SubmissionRecord record )
	{
		if( record.previewTexture != null )
			Destroy( record.previewTexture );
		
		
		string imageFilename = Path.Combine( pumpkinCarvingPicsPath, record.displayCode + ".jpg" );
		
		WWW www = new WWW( "file://" + imageFilename );
		yield return www;
		
		if( www.error != null )
		{
			Logger.LogError( this, "Could not load preview texture: " + imageFilename );
		}
		else
		{
			// A non-readable texture is enough, since the preview is only displayed.
			record.previewTexture = www.textureNonReadable;
			
		}
		
		www.Dispose();
		
		
		record.submissionItemGO = NGUITools.AddChild( submissionHistoryHolderGO, submissionHistoryItemPrefabGO );
		
		PumpkinCarvingSubmissionItem si = record.submissionItemGO.GetComponent<PumpkinCarvingSubmissionItem>();
		
		si.nameLabel.text = record.name;
		si.captionLabel.text = record.caption;
		si.codeLabel.text = record.displayCode;
		si.submissionCode = record.displayCode;
		
		si.dotTexture.mainTexture = record.previewTexture;
		
		submissionHistoryHolderGO.GetComponent<UIGrid>().repositionNow = true;
	}
	
	
	
	/// <summary>
	/// The previews are created by the file loads, so they are destroyed here when the screen goes
	/// away.
	/// </summary>
	void OnDestroy()
	{
		foreach( SubmissionRecord s in records )
		{
			Destroy( s.previewTexture );
		}
	}
	
	/// <summary>
	/// Opens the online view only if the parental gate reports success. For example, the code ABC
	/// replaces [CODE] in viewOnlineURL before the URL is opened.
	/// </summary>
	public void ViewSubmissionOnline( string code )
	{
		Logger.Log( this, "Attempting to view submission online" );
		
		UIController.Instance.ShowParentalGate
		( 	ParentalGatePanel.GatedAccessType.ExternalSite,
			( bool success ) => 
			{
				if( success )
				{
					string display = viewOnlineURL.Replace( "[CODE]", code );
					Application.OpenURL( display );
				}
				else
				{
					Logger.Log( this, "Parental Gate NOT passed" );
				}
				
			}
		); 
		
	}
	
}
