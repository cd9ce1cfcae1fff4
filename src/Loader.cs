/*
 * Runs the loading screen. After Vuforia reports its init call, it keeps retrying the camera
 * permission check. Once access is granted, it unpacks the bundled content and then loads scene 1
 * asynchronously. The progress bar shows unpack progress first and then scene load progress. A
 * language button opens the language selection panel and keeps its flag sprite in line with the
 * current language.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class Loader : MonoBehaviour
{
	public UISlider progressBar;

	public VuforiaInitialization vuforiaInitialization;

	public UILabel labelLoading;

	public UILabel labelUnpacking;

	UISprite languageSprite;

	public LanguageSelectionPanel languageSelectionPanel;

	public GameObject languageButtonGO;

	BundledContentUnpacker unpacker;
	CameraAccessChecker cameraAccessChecker;

	void Awake()
	{
		// The app checks start only from this event, so nothing loads until Vuforia initialization
		// has been called.
		vuforiaInitialization.onVuforiaInitCalled += VuforiaInitialized;

		unpacker = GetComponent<BundledContentUnpacker>();
		cameraAccessChecker = GetComponent<CameraAccessChecker>();

		LocalizationManager.Instance.SetupLocalization();

		labelLoading.gameObject.SetActive(false);
		labelUnpacking.gameObject.SetActive(false);

		ShowProgressBar(false);
	}

	void Start()
	{
		SetupLocalizationUI();
	}

	void VuforiaInitialized()
	{
		StartCoroutine(DoAppChecks());
	}

	void RefreshLocalizationUI()
	{
		// Needs languageSprite, which SetupLocalizationUI assigns in Start.
		languageSprite.spriteName = LocalizationManager.Instance.CurrentLanguageInfo.spriteName;
	}

	void SetupLocalizationUI()
	{
		LocalizationManager.Instance.SetupLocalization();

		languageSprite = languageButtonGO.GetComponent<UISprite>();

		UIEventListener.Get(languageButtonGO).onPress += delegate (GameObject go, bool state)
		{
			if (state == true)
			{
				Logger.Log(this, "Language button pressed");
				languageSelectionPanel.SetPanelVisible(true);
			}
		};

		// Lists are populated before OnLocalize is broadcast, so each listener localizes against
		// filled lists.
		UIRoot.Broadcast("PopulateLanguageLists");

		RefreshLocalizationUI();

		UIRoot.Broadcast("OnLocalize");
	}

	void OnLocalize()
	{
		// Awake's localization setup already broadcasts this, before Start has found the language sprite.
		if (languageSprite != null) RefreshLocalizationUI();
	}

	IEnumerator DoAppChecks()
	{
		// Repeats the full check, with a 2-second pause after each denial, until access is
		// granted; the scene never loads without it.
		while(cameraAccessChecker.CameraAccessGranted == false)
		{
			yield return StartCoroutine(cameraAccessChecker.DoCameraCheck());
			if (cameraAccessChecker.CameraAccessGranted == false)
			{
				yield return new WaitForSeconds(2.0f);
			}
		}
		yield return StartCoroutine(LoadScene());
	}

	void ShowProgressBar(bool show)
	{
		NGUITools.SetActive(progressBar.gameObject, show);
	}

	void SetProgress(float t)
	{
		progressBar.value = t;
	}

	IEnumerator LoadScene()
	{
		Logger.Log(this, "Beginning load sequence");

		SetProgress(0.0f);
		ShowProgressBar(true);

		labelUnpacking.gameObject.SetActive(true);

		yield return new WaitForEndOfFrame();

		// Must run before the polling loop, because it resets Finished to false.
		unpacker.UnpackBundledContents();

		while(!unpacker.Finished)
		{
			SetProgress(unpacker.Progress);
			yield return new WaitForEndOfFrame();
		}

		labelUnpacking.gameObject.SetActive(false);

		SetProgress(0.0f);

		labelLoading.gameObject.SetActive(true);

		yield return new WaitForEndOfFrame();

		Logger.Log(this, "Beginning to load main scene");

		// Loads by build index, so the main scene must sit at index 1 in the build settings.
		AsyncOperation loadOperation = SceneManager.LoadSceneAsync(1);

		while (!loadOperation.isDone)
		{
			// Unity's async load progress stays at 0.9 until scene activation, so the bar may stop
			// short of full.
			SetProgress(loadOperation.progress);
			yield return new WaitForEndOfFrame();
		}

		labelLoading.gameObject.SetActive(false);
	}
}
