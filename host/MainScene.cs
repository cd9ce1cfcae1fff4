// Builds scene 1, the main scene, as the app's scene file holds it: the managers, the AR camera rig and the NGUI interface.
// Every root is built inactive and switched on at the end, managers first, so Awake sees a complete scene as in Unity.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Vuforia;
using static Host.Build;

namespace Host
{
	public static partial class Scenes
	{
		/// <summary>
		/// Every object made by Root, in creation order, waiting to be switched on together at the
		/// end of the build.
		/// </summary>
		static readonly List<GameObject> sceneRoots = new List<GameObject>();

		public static void BuildMainScene()
		{
			Current = "Main";
			// Cleared so that a rebuilt scene does not switch on roots from an earlier build.
			sceneRoots.Clear();
			// AppSettings is the first root, so it is the first switched on, ahead of the camera
			// and the managers.
			AppSettings settings = Root("AppSettings").AddComponent<AppSettings>();
			PointAtServer(settings);
			GameObject arCamera = BuildARCamera();
			Root("VR Holder");
			BuildManagers(arCamera);

			Transform ui = UIRootObject();
			// The UI root is not made through Root, so it is not in sceneRoots. It stays off until
			// every root is on.
			ui.gameObject.SetActive(false);
			UIController controller = ui.gameObject.AddComponent<UIController>();
			ui.gameObject.AddComponent<AudioSource>();
			controller.pagePopupSound = Clip("PagePopup");
			controller.HandsTextureGeneric = "HandsGeneric";
			controller.HandsTextureiOS = "HandsiOS";
			// Registered under the name HandsTextureGeneric holds.
			Engine.Resources["HandsGeneric"] = Engine.BuildAsset(() => Obj("HandsGeneric", null, typeof(UITexture)));
			BuildMainUI(ui, controller);

			// Roots made while building the UI (the home character and camera,
			// ScreenCaptureManager) are in this list too, so they come on before the UI.
			foreach (GameObject root in sceneRoots) root.SetActive(true);
			ui.gameObject.SetActive(true);
		}

		// The URLs the scene's AppSettings holds, pointed at the server stand-in (after the mirror the host was given, if
		// any); the host's switches for user accounts and a plain (unencrypted) catalog.
		static void PointAtServer(AppSettings s)
		{
			string url = host.ServerUrl;
			s.catalogURLs = new List<string> { url + "catalog.xml" };
			s.blobURLs = new List<string> { url + "blobs/" };
			if (host.Options.Mirror is string m)
			{
				m = m.TrimEnd('/') + "/";
				s.catalogURLs.Insert(0, m + "catalog.xml");
				s.blobURLs.Insert(0, m + "blobs/");
			}
			s.UserAccountsEnabled = host.Options.Accounts;
			// This must agree with how HostApp wrote the catalog; both come from PlainCatalog.
			s.encryptCatalog = !host.Options.PlainCatalog;
			s.campaignURLs = new List<string> { url + "api/" };
			s.accountServerURL = url + "webserver/";
			s.favoriteUploadURL = url + "quiverchars/uploadcapture.php";
			// A static field, so this applies to the whole app rather than to this AppSettings.
			AppSettings.LocalizationCSVURL = url + "pub/localization_quiver.csv";
		}

		// The AR camera: Vuforia's behaviour on the main camera, its video background plane, and what the code reads on it.
		static GameObject BuildARCamera()
		{
			GameObject cam = Root("ARCamera");
			// Tagged so that lookups by the MainCamera tag find the AR camera.
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.AddComponent<AudioListener>();
			cam.AddComponent<VuforiaBehaviour>();
			cam.AddComponent<ReverseCullingDirection>();
			GameObject plane = Obj("BackgroundPlane", cam.transform);
			plane.AddComponent<MeshFilter>();
			plane.AddComponent<MeshRenderer>().sharedMaterial = Mat("VideoBackground");
			plane.AddComponent<BackgroundPlaneBehaviour>();
			return cam;
		}

		static void BuildManagers(GameObject arCamera)
		{
			ColARManager colar = Root("ColARManager").AddComponent<ColARManager>();
			colar.CueMaterial = Mat("Cue");
			colar.MaskMaterial = Mat("Mask");
			colar.ShaderExtractor = colar.gameObject.AddComponent<ShaderExtractor>();
			Set(colar.ShaderExtractor, "material", new Material(Shader.Find("Hidden/HomographyExtraction")));

			Root("ContentManager").AddComponent<ContentManager>();
			Root("AssetManager").AddComponent<AssetManager>();
			Root("PagePackManager").AddComponent<PagePackManager>();

			GameObject iap = Root("IAPManager");
			iap.AddComponent<IAPManager>();
			Obj("AmazonStore", iap.transform, typeof(ColARInAppPurchaseAmazon));

			Root("AccountManager").AddComponent<AccountManager>();
			GameObject analytics = Root("AnalyticsManager");
			analytics.AddComponent<GoogleAnalyticsV4>();
			analytics.AddComponent<AnalyticsManager>();
			Root("PushNotificationReceiver").AddComponent<PushNotificationReceiver>();
			Root("AuthenticityChecker").AddComponent<AuthenticityChecker>();
			// An empty array rather than null: there are no root certificates.
			Root("SSLCertificateManager").AddComponent<SSLCertificateManager>().Root_Certificates = new TextAsset[0];

			GameObject pinning = Root("PinningManager");
			PinningManager pm = pinning.AddComponent<PinningManager>();
			pinning.AddComponent<PinningDragManager>().scaleSpeed = 0.005f;
			pm.PinObjectTransform = Obj("PinObject", pinning.transform).transform;
			pm.UnpinnedContentTransform = Obj("UnpinnedContent", pinning.transform).transform;
			pm.PinnedSceneLightingTransform = Obj("PinnedSceneLighting", pinning.transform).transform;
			pm.StagingTransform = Obj("Staging", pinning.transform).transform;
			pm.ARCameraGO = arCamera;
			pm.GroundPlaneMaterial = Mat("GroundPlaneShadow");
			pm.GroundPlaneMaterial.SetFloat("_ShadowIntensity", 0.5f);
			pm.GroundPlane = Obj("GroundPlane", pinning.transform);
			pm.GroundPlane.layer = LayerMask.NameToLayer("GroundPlane");
			pm.GroundPlane.AddComponent<MeshFilter>();
			pm.GroundPlane.AddComponent<MeshRenderer>().sharedMaterial = pm.GroundPlaneMaterial;
			// A wide, very thin box: 1000 × 1000 across and 0.01 high.
			pm.GroundPlane.AddComponent<BoxCollider>().size = new Vector3(1000f, 0.01f, 1000f);
			// The ground plane stays off even after its root is switched on at the end of the
			// build.
			pm.GroundPlane.SetActive(false);
			pm.pinnablePrefabMaterialsToTexture = new List<Material>();
		}

		// A scene root, inactive until the whole scene is built.
		static GameObject Root(string name)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			sceneRoots.Add(go);
			return go;
		}

		/// <summary>
		/// A small blank texture for fields that need some texture.
		/// </summary>
		static Texture2D Blank() => new Texture2D(2, 2);

		static GameObject Group(string name, Transform parent, float x = 0f, float y = 0f) => At(Obj(name, parent), x, y);

		// A sprite with a collider whose size is set: a tappable area that is not an NGUI button.
		static UISprite Area(string name, Transform parent, int w, int h, int depth = 0)
		{
			UISprite s = Sprite(name, parent);
			s.SetDimensions(w, h);
			s.depth = depth;
			s.gameObject.AddComponent<BoxCollider>();
			// ResizeCollider runs after SetDimensions so the collider takes the w × h size set
			// here.
			s.ResizeCollider();
			return s;
		}

		static UITexture Tex(string name, Transform parent, bool tappable = false, int w = 100, int h = 100)
		{
			UITexture t = Add<UITexture>(name, parent);
			t.SetDimensions(w, h);
			if (tappable)
			{
				t.gameObject.AddComponent<BoxCollider>();
				t.ResizeCollider();
			}
			return t;
		}

		static UIWidget Widget(string name, Transform parent, int w, int h)
		{
			UIWidget wd = Add<UIWidget>(name, parent);
			wd.SetDimensions(w, h);
			return wd;
		}

		static UIToggle Toggle(string name, Transform parent, int group, float y, string label)
		{
			// Rows are 300 × 60 boxes. NGUI toggles that share a non-zero group act as one choice:
			// turning one on turns the others off.
			UISprite box = Area(name, parent, 300, 60);
			At(box, 0f, y);
			UIToggle t = box.gameObject.AddComponent<UIToggle>();
			t.group = group;
			t.activeSprite = Sprite(name + "Check", box.transform, "Checkmark");
			Label(name + "Label", box.transform, label);
			return t;
		}

		static UIInput Input(string name, Transform parent, float y)
		{
			UISprite box = Area(name, parent, 500, 60);
			At(box, 0f, y);
			UIInput input = box.gameObject.AddComponent<UIInput>();
			input.label = Label(name + "Text", box.transform);
			return input;
		}

		static UIPanel Panel(string name, Transform parent, int depth = 0)
		{
			UIPanel p = Add<UIPanel>(name, parent);
			p.depth = depth;
			return p;
		}
	}
}
