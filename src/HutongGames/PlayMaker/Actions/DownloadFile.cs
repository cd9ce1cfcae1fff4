/*
 * Starts a file download and reports on it through FSM variables and events. On entry it adds a
 * download component of the type selected by AppSettings.downloadMode, describes the local target
 * with a UrlDownloadResource, registers itself as listener and starts it. Progress callbacks
 * update a float variable, while the success and failure callbacks fire their event, put back the
 * certificate validation callback swapped in on entry, and finish the action, which stays active
 * until then.
 */
using System.Net;
using System.Net.Security;
using HutongGames.PlayMaker;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.File)]
	[Tooltip("Downloads A File")]
	public class DownloadFile : FsmStateAction, Download.DownloadListener
	{
		[RequiredField]
		public FsmString url;
		
		[RequiredField]
		public FsmString pathToSaveTo;

		public FsmString fileDescription;

		public FsmInt fileSize;

		public FsmBool ignoreHTTPSErrors;
		
		[UIHint(UIHint.Variable)]
		public FsmFloat DownloadProgress;
		public FsmEvent DownloadComplete;
		public FsmEvent DownloadFailed;

		[UIHint(UIHint.Variable)]
		[ObjectType(typeof(Download))]
		public FsmObject DownloadObject;

		/// <summary>
		/// Holds the certificate validation callback that was active before this action replaced
		/// it; it is read again on entry, so the value restored is the one current when the
		/// download began.
		/// </summary>
		private RemoteCertificateValidationCallback cb = ServicePointManager.ServerCertificateValidationCallback;

		public override void Reset()
		{
			url = null;
			pathToSaveTo = null;
            fileDescription = null;
			fileSize = null;
			ignoreHTTPSErrors = null;
			DownloadProgress = null;
			DownloadComplete = null;
			DownloadFailed = null;
			DownloadObject = null;
		}

		public override void OnEnter()
		{
			Download download = null;

			// The download component goes on the PagePackManager's GameObject when that singleton
			// exists, otherwise on the GameObject owning this FSM.
			GameObject downloadGameObject = PagePackManager.Instance != null ? PagePackManager.Instance.gameObject : null;
			if (downloadGameObject == null)
			{
				downloadGameObject = Fsm.GameObject;
			}
			switch (AppSettings.Instance.downloadMode)
			{
				case AppSettings.DownloadMode.WWW:
					download = downloadGameObject.AddComponent<DownloadWWW>();
					break;
				case AppSettings.DownloadMode.WebClient:
					download = downloadGameObject.AddComponent<DownloadWebClient>();
					break;
				case AppSettings.DownloadMode.UnityWebRequest:
					download = downloadGameObject.AddComponent<DownloadUnityWebRequest>();
					break;
			}

			Resource resource;
			// A set fileDescription becomes the resource description; otherwise "File Download" is
			// used. Size starts at 1 and is replaced only when fileSize is given.
			if (fileDescription != null)
			{
				resource = new UrlDownloadResource(pathToSaveTo.Value, fileDescription.Value);
			}
			else
			{
				resource = new UrlDownloadResource(pathToSaveTo.Value);
			}
			if (fileSize != null && !fileSize.IsNone)
			{
				resource.size = fileSize.Value;
			}
			download.ConfigureDownload(url.Value, resource);
			// The listener is registered and the file is handed to PagePackManager before
			// StartDownload, so this action is already listening when the download begins.
			download.AddListener(this);
			if (PagePackManager.Instance != null)
			{
				PagePackManager.Instance.AddDownloadingFile(download);
			}

			cb = ServicePointManager.ServerCertificateValidationCallback;
			if (ignoreHTTPSErrors != null && ignoreHTTPSErrors.Value)
			{
				Debug.LogWarning("Using default https certificate validation");
				// While set, this callback accepts a server certificate only when the TLS checks
				// report no policy errors.
				ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None; 
			}

			download.StartDownload();
			
			if (DownloadObject != null && !DownloadObject.IsNone)
			{
				DownloadObject.Value = download;
			}
		}

		public void OnDownloadProgress(Download download)
		{
			if (DownloadProgress != null)
			{
				DownloadProgress.Value = download.Progress;
			}
		}

		public void OnDownloadSuccess(Download download)
		{
			if (DownloadComplete != null)
			{
				Fsm.Event(DownloadComplete);
			}

			if (ignoreHTTPSErrors != null && ignoreHTTPSErrors.Value)
			{ 
				ServicePointManager.ServerCertificateValidationCallback = cb;
			}

			Finish();
		}

		public void OnDownloadFailure(Download download)
		{
			if (DownloadFailed != null)
			{
				Fsm.Event(DownloadFailed);
			}
			if (ignoreHTTPSErrors != null && ignoreHTTPSErrors.Value)
			{ 
				ServicePointManager.ServerCertificateValidationCallback = cb;
			}
			Finish();
		}
		
		public class UrlDownloadResource : Resource
		{
			private string _pathToSaveTo;
			private string _description;

			public UrlDownloadResource(string pathToSaveTo)
			{
				this._pathToSaveTo = pathToSaveTo;
				_description = "File Download";
				this.downloadPriority = 10;
				this.size = 1;
			}

			public UrlDownloadResource(string pathToSaveTo, string description)
			{
				_pathToSaveTo = pathToSaveTo;
				_description = description;
				downloadPriority = 10;
				size = 1;
			}

			public override string LocalPath {
				get {
					return _pathToSaveTo;
				}
			}

			public override string DebugDescription {
				get {
					return _description;
				}
			}
		}
	}
}
