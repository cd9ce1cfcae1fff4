using UnityEngine;

public class LoadingScreen : MonoBehaviour {
	public UISlider progressBar;
	
	private UnityEngine.SceneManagement.Scene LoaderScene;
	private bool WaitingForLoaderSceneToFinish = false;
	
	void Start () {
		LoaderScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("LoaderScene");
		WaitingForLoaderSceneToFinish = true;
	}
	
	void Update () {
		// step 1: await the scene finished loading
		if (WaitingForLoaderSceneToFinish) {
			// Waits until the LoaderScene is no longer loaded, then starts loading local page
			// packs once.
			if (!LoaderScene.isLoaded) {
				if (PagePackManager.Instance != null) {
					StartCoroutine(PagePackManager.Instance.LoadLocalPagePacks());
				}
				WaitingForLoaderSceneToFinish = false;
			}
			return;
		} 
		
		if (PagePackManager.Instance != null) {
			if (!PagePackManager.Instance.HasLoadedAllLocalPagePacks()) {
				// step 2: await loading all the local pagepacks
				int tot = PagePackManager.Instance.TotalLocalPagePacks;
				// Avoids dividing by zero when there are no local packs.
				if (tot == 0) tot = 1;
				int agencyLoaded = tot - PagePackManager.Instance.QueuedLocalPagePackCount();
				// Example: with 4 packs and 1 still queued, the bar shows 3/4 = 0.75.
				progressBar.value = ((float)agencyLoaded)/((float)tot);
			} else {
				// step 3: download the catalog
				PagePackManager.Instance.RetrieveCatalog();
				// step 4: (if opening to home-screen) go to home screen
				if (AppSettings.Instance != null) {
					if (AppSettings.Instance.launchDirectlyToAR) {
						if (UIController.Instance != null) {
							UIController.Instance.GoToPlayScreen(null);
						}
					} else {
						if (UIController.Instance != null) {
							// go to the home screen
							UIController.Instance.GoToHomeScreen(null);
						}

						// step 5: login automatically if there are cached credentials, else display not logged in and login screen (if applicable)
						if (AppSettings.Instance.UserAccountsEnabled && AccountManager.Instance != null) {
							// Shows the login screen only when no cached credentials could be
							// loaded.
							if (!AccountManager.Instance.LoadFromPlayerPrefs()) {
								// remaining to be logged in, show the Login screen
								LoginScreen.Instance.Show();
							}
						}
					}			
				}

				// Disable this component
				this.enabled = false;
			}
		}
	}
}
