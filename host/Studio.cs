// Builds the studio scene (the host's --studio option): the page-preview scene the project keeps beside the app.
// Every page prefab the host knows is laid in it at the origin, with a ColARPageStudioManager carrying two sample
// colourings; a camera looks down on them as the AR camera would on a page; the StudioManager shows one page at a time
// and its interface steps through them (NextPageButton, PrevPageButton), starts and resets the page (ActivateButton,
// ResetButton), pauses time (PauseButton) and changes the colouring (NextTextureButton, PrevTextureButton,
// CorrectTextureButton). The page prefabs read their pack from a PagePackManager, which finds none installed here, and the
// settings from an AppSettings pointed at the server stand-in as the main scene's is; their analytics go to an AnalyticsManager
// as the main scene's do.
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	public static partial class Scenes
	{
		public static void BuildStudioScene() => Engine.Build(Studio);

		static void Studio()
		{
			Current = "Studio";
			Engine.SceneNames[0] = "Studio";
			PointAtServer(new GameObject("AppSettings").AddComponent<AppSettings>());
			GameObject analytics = new GameObject("AnalyticsManager");
			analytics.AddComponent<GoogleAnalyticsV4>();
			analytics.AddComponent<AnalyticsManager>();
			Transform ui = UIRootObject();
			GameObject managerGO = new GameObject("StudioManager");
			managerGO.AddComponent<AudioSource>();
			StudioManager sm = managerGO.AddComponent<StudioManager>();
			StudioColARManager scm = managerGO.AddComponent<StudioColARManager>();
			GameObject cam = Obj("Main Camera", managerGO.transform, typeof(Camera), typeof(AudioListener));
			cam.tag = "MainCamera";
			// As the AR camera sees a 210 x 297 page: straight down on it, its top edge up, filling 80% of the tighter side.
			float tanY = Mathf.Tan(30f * Mathf.Deg2Rad), tanX = tanY * UnityEngine.Screen.width / UnityEngine.Screen.height;
			cam.transform.position = new Vector3(0f, Mathf.Max(105f / (0.8f * tanX), 148.5f / (0.8f * tanY)), 0f);
			cam.transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);

			sm.pageNameLabel = Label("PageName", ui);
			sm.pagePackNameLabel = Label("PagePackName", ui);
			sm.pageCountsLabel = Label("PageCounts", ui);
			sm.musicLabel = Label("MusicLabel", ui);
			sm.prevButtonGO = StudioButton("PrevPageButton", ui, -300f, 560f, "Previous");
			sm.nextButtonGO = StudioButton("NextPageButton", ui, 300f, 560f, "Next");
			sm.activateButtonGO = StudioButton("ActivateButton", ui, -300f, -560f, "Activate");
			sm.resetButtonGO = StudioButton("ResetButton", ui, -100f, -560f, "Reset");
			sm.pauseButtonGO = StudioButton("PauseButton", ui, 100f, -560f, "Pause");
			scm.correctTextureButtonGO = StudioButton("CorrectTextureButton", ui, 300f, -560f, "Correct");
			scm.prevTextureButtonGO = StudioButton("PrevTextureButton", ui, -300f, -480f, "Previous colouring");
			scm.nextTextureButtonGO = StudioButton("NextTextureButton", ui, 300f, -480f, "Next colouring");
			sm.sceneUIHolderGO = Add<UIPanel>("SceneUIHolder", ui).gameObject;
			// Built after the StudioManager, which starts first and hides all but the shown page: a page's scripts start when it
			// is first shown.
			new GameObject("PagePackManager").AddComponent<PagePackManager>();
			foreach (string code in Engine.BundleAssets.Keys.Where(k => !k.EndsWith("_vr") && !k.EndsWith("_vrUI")).ToList())
			{
				GameObject page;
				try { page = Object.Instantiate((GameObject)Engine.BundleAssets[code]()); }
				catch (System.Exception e)
				{
					Debug.LogError("Studio: page " + code + " left out, its prefab needs the app's scene: " + e.Message);
					continue;
				}
				page.name = code;
				if (page.GetComponent<PageInfo>().GetType() != typeof(ColARPageInfo)) continue;
				ColARPageStudioManager psm = page.AddComponent<ColARPageStudioManager>();
				psm.ColouringTextures = new[] { Colouring(code + "Colouring1", new Color32(230, 60, 60, 255)), Colouring(code + "Colouring2", new Color32(60, 90, 230, 255)) };
				page.GetComponent<ColARPageInfo>().correctTexture = Colouring(code + "Correct", new Color32(250, 250, 250, 255));
			}
		}

		static GameObject StudioButton(string name, Transform parent, float x, float y, string text)
		{
			GameObject b = Button(name, parent);
			b.transform.localPosition = new Vector3(x, y, 0f);
			Label(name + "Label", b.transform, null, text);
			return b;
		}

		static Texture2D Colouring(string name, Color32 colour)
		{
			Texture2D t = new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = name };
			t.SetPixels32(Enumerable.Repeat(colour, 64 * 64).ToArray());
			t.Apply();
			return t;
		}
	}
}
