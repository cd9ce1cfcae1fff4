// Page prefabs of the Dot Day popup, the pumpkin carving and the fireworks magician, with the campaign upload
// interface the Dot Day and pumpkin pages carry. The parts the code switches on carry an FSM that logs
// as it starts ("dotday: dot popped up", "pumpkincarving: pumpkin shown", "fireworks: burst", the Dot Day effects).
using System.Collections.Generic;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	public static partial class QuizAndCampaignGames
	{
		// The dot is a dome on the page centre whose UVs are the page point beneath each vertex, so the popup's particles
		// take their colours from the colouring there; the Dot button then cycles the effects.
		static GameObject DotDay()
		{
			const string code = "dotday";
			GameObject root = Pages.PlainModel(code);
			Transform c = Content(root, code);
			// The root's particle system does not play on its own; its particles start motionless
			// and live 60 seconds, so they stay where they appear.
			ParticleSystem ps = root.AddComponent<ParticleSystem>();
			(ps.playOnAwake, ps.startSpeed, ps.startLifetime) = (false, 0f, 60f);
			DotDayScene scene = root.AddComponent<DotDayScene>();
			scene.initialDotGroupGO = At(Obj("InitialDotGroup", c), 0f, 0.005f, 0f);
			scene.effectsHolderGO = Obj("DotEffects", c);
			// The effects holder starts switched off, so none of the effect FSMs logs until the
			// holder is turned on.
			scene.effectsHolderGO.SetActive(false);
			foreach (string effect in new[] { "Spinning dot", "Bouncing dot", "Sparkling dot" })
				LogWhenShown(Shape(effect, scene.effectsHolderGO.transform), code + ": " + effect);

			DotDayPopupEffect popup = root.AddComponent<DotDayPopupEffect>();
			Vector2 size = PageSize(code);
			popup.initialDotGO = Shape("Dot", scene.initialDotGroupGO.transform);
			// The dome is 0.3 page widths in radius and 0.12 high; with the default 210 by 297
			// page the aspect passed is about 1.414.
			popup.initialDotGO.AddComponent<MeshFilter>().sharedMesh = Dome(0.3f, 0.12f, size.y / size.x);
			LogWhenShown(popup.initialDotGO, code + ": dot popped up");
			popup.initialShadowGO = Shape("DotShadow", scene.initialDotGroupGO.transform);
			popup.whiteTex = new Texture2D(4, 4) { name = "White" };
			// The popup scale rises steeply from 0, overshoots to 1.1 at 70% of the way, and
			// settles at 1.
			popup.popupCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(0.7f, 1.1f), new Keyframe(1f, 1f));
			ColARPageInfo info = root.GetComponent<ColARPageInfo>();
			// Only the first material PlainModel listed is kept, and the dot's own material is
			// added so it is textured from the colouring as well; that first entry must exist.
			info.materialsToTexture = new[] { info.materialsToTexture[0], popup.initialDotGO.GetComponent<Renderer>().sharedMaterial };
			// The UI prefab is built as an asset, and the two field names passed are those the Dot
			// Day UI uses for its preview texture and its empty-history label.
			info.uiPrefabGO = Engine.BuildAsset(() => CampaignUI<DotDayUI, DotDaySubmissionItem>("DotDay", "dotday", "dotday-secret", "dotPreviewUITexture", "noDotsUploadedYetLabel"));
			return root;
		}

		// A dome of radius r and height h (page widths) standing on the page; aspect is the page's height over its width.
		static Mesh Dome(float r, float h, float aspect)
		{
			// Five rows of 13 vertices (k 0 to 4, j 0 to 12) give 65 vertices and 48 quads, so 96
			// triangles; column 12 repeats column 0, so the seam closes without wrapping indices.
			const int rings = 4, segments = 12;
			List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			List<Vector2> uv = new List<Vector2>();
			List<int> tris = new List<int>();
			for (int k = 0; k <= rings; k++)
				for (int j = 0; j <= segments; j++)
				{
					// phi runs from 0 at the top, where all 13 vertices of row 0 meet at (0, h,
					// 0), to π/2 at the base, which is a circle of radius r at height 0.
					float phi = Mathf.PI / 2f * k / rings, theta = 2f * Mathf.PI * j / segments;
					Vector3 p = new Vector3(r * Mathf.Sin(phi) * Mathf.Cos(theta), h * Mathf.Cos(phi), r * Mathf.Sin(phi) * Mathf.Sin(theta));
					v.Add(p);
					// The normal is the gradient of x²/r² + y²/h² + z²/r², so it stays right for a
					// flattened dome; at the apex it points straight up.
					n.Add(new Vector3(p.x / (r * r), p.y / (h * h), p.z / (r * r)).normalized);
					// Content is scaled by the page width, so x is in page widths and maps
					// straight to u, while z is divided by the aspect because the page is that
					// many widths tall; a base vertex at z 0.3 on a 210 by 297 page gets v ≈ 0.5 +
					// 0.212 = 0.712.
					uv.Add(new Vector2(0.5f + p.x, 0.5f + p.z / aspect));
					if (k < rings && j < segments)
					{
						// a is this vertex and b the one at the same column in the next row, and
						// the two triangles cover the quad between columns j and j + 1.
						int a = k * (segments + 1) + j, b = a + segments + 1;
						tris.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
					}
				}
			return new Mesh { name = "Dot", vertices = v.ToArray(), uv = uv.ToArray(), triangles = tris.ToArray(), normals = n.ToArray() };
		}

		// As the scene begins its FSM asks PumpkinPage to carve; the native carver's model is shown under PumpkinHolder.
		static GameObject Pumpkin()
		{
			const string code = "pumpkincarving";
			GameObject root = Pages.PlainModel(code);
			Transform c = Content(root, code);
			PumpkinPage page = root.AddComponent<PumpkinPage>();
			page.pageCode = code;
			page.DefaultMaterial = Mat("Pumpkin");
			page.alignTex = new Texture2D(16, 16) { name = "PumpkinAlign" };
			page.mask = FaceMask();
			page.parentTransform = At(Obj("PumpkinHolder", c), 0f, 0.01f, 0f).transform;
			// The holder starts off, so its FSM logs "pumpkincarving: pumpkin shown" only when the
			// holder is switched on.
			page.parentTransform.gameObject.SetActive(false);
			LogWhenShown(page.parentTransform.gameObject, code + ": pumpkin shown");
			// The carver FSM idles until a "begin" event, which from any state enters Carve and
			// sends DoCarve, a message that PumpkinPage on the same root can receive.
			PlayMakerFSM fsm = Pages.Fsm(root, code + " carver");
			fsm.Fsm.AddState("Idle");
			fsm.Fsm.AddState("Carve", new SendMessage { methodName = "DoCarve" });
			fsm.Fsm.AddGlobalTransition("begin", "Carve");
			// The pumpkin UI uses the same builder as Dot Day, with its own field names for the
			// preview and the empty label.
			root.GetComponent<ColARPageInfo>().uiPrefabGO = Engine.BuildAsset(() => CampaignUI<PumpkinCarvingUI, PumpkinCarvingSubmissionItem>("PumpkinCarving", "pumpkin", "pumpkin-secret", "carvingPreviewUITexture", "noPumpkinsUploadedYetLabel"));
			return root;
		}

		// Where the carving cuts: two eyes and a mouth, white on clear.
		static Texture2D FaceMask()
		{
			const int s = 64;
			Texture2D mask = new Texture2D(s, s, TextureFormat.RGBA32, false) { name = "PumpkinMask" };
			Color32[] px = new Color32[s * s];
			for (int y = 0; y < s; y++)
				for (int x = 0; x < s; x++)
				{
					// The eyes cover rows 39 to 47 in columns 17 to 25 and 39 to 47, and the mouth
					// covers rows 15 to 21 in columns 17 to 47; rows count up from the bottom, so
					// the eyes sit above the mouth.
					bool eye = y > 38 && y < 48 && (x > 16 && x < 26 || x > 38 && x < 48), mouth = y > 14 && y < 22 && x > 16 && x < 48;
					px[y * s + x] = eye || mouth ? new Color32(255, 255, 255, 255) : new Color32(0, 0, 0, 0);
				}
			mask.SetPixels32(px);
			mask.Apply();
			return mask;
		}

		// A touch on the magician waves the wand and, 1.3 s later, lights the three rockets; each bursts 3.2 to 4.2 s
		// after it is lit. The UI's button blends the magician and tree between the colouring and the official art.
		static GameObject Fireworks()
		{
			const string code = "fireworks";
			GameObject root = Pages.PlainModel(code);
			Transform c = Content(root, code);
			GeoffreyFireworks show = root.AddComponent<GeoffreyFireworks>();
			show.geoffreyMaterial = Mat("Geoffrey");
			show.treeMaterial = Mat("Tree");
			GameObject magician = At(Obj("Geoffrey", c, typeof(AudioSource)), 0f, 0.05f, -0.2f);
			magician.GetComponent<AudioSource>().clip = Clip("Magic", 2f);
			magician.AddComponent<MeshRenderer>().sharedMaterial = show.geoffreyMaterial;
			magician.AddComponent<BoxCollider>().size = new Vector3(0.15f, 0.3f, 0.15f);
			Animator wave = Animated(magician, "idle", ("idle", 1f, true), ("wave", 1.5f, false));
			// The "wave" trigger plays the 1.5 s wave, which goes back to idle when its clip ends.
			Go(wave, "idle", "wave", "wave");
			Go(wave, "wave", "idle");
			show.geoffrey = magician.AddComponent<GeoffreyMagician>();
			show.geoffrey.wandParticles = Particles("WandSparkles", magician.transform);
			At(Obj("Tree", c), -0.3f, 0.1f, -0.3f).AddComponent<MeshRenderer>().sharedMaterial = show.treeMaterial;

			GameObject holder = Obj("FireworksHolder", c);
			GameObject firework = Engine.BuildAsset(() =>
			{
				GameObject f = Obj("Firework", null, typeof(ParticleSystem));
				LogWhenShown(f, code + ": burst");
				return f;
			});
			TRURocket[] rockets = new TRURocket[3];
			for (int i = 0; i < 3; i++)
			{
				// The rockets stand 0.25 apart at x -0.25, 0 and 0.25, up the page at z 0.3.
				GameObject r = At(Shape("Rocket" + i, c), -0.25f + 0.25f * i, 0.02f, 0.3f);
				r.AddComponent<AudioSource>();
				// A rocket goes from ready to launch on its trigger and to spent when the 3.2 s
				// clip ends, and "reset" brings it back to ready from any state.
				Animator a = Animated(r, "ready", ("ready", 1f, true), ("launch", 3.2f, false), ("spent", 1f, true));
				Go(a, "ready", "launch", "launch");
				Go(a, "launch", "spent");
				Go(a, null, "ready", "reset");
				TRURocket rocket = rockets[i] = r.AddComponent<TRURocket>();
				(rocket.fuseClip, rocket.whooshClip, rocket.boomClip) = (Clip("Fuse", 1.2f), Clip("Whoosh", 2f), Clip("Boom", 1.5f));
				rocket.fuseParticles = Particles("Fuse", r.transform);
				rocket.smokeParticles = Particles("Smoke", r.transform);
				// All three rockets share one firework prefab and one holder, and each spawns its
				// firework at its own burst point 0.6 above it.
				rocket.fireworksPrefab = firework;
				rocket.fireworksHolder = holder;
				rocket.fireworksSpawnTarget = At(Obj("BurstPoint", r.transform), 0f, 0.6f, 0f);
			}
			(show.rocketLeft, show.rocketCenter, show.rocketRight) = (rockets[0], rockets[1], rockets[2]);

			root.GetComponent<ColARPageInfo>().uiPrefabGO = Engine.BuildAsset(() =>
			{
				GameObject go = Obj("FireworksUI", null, typeof(UIWidget));
				GeoffreyFireworksUI ui = go.AddComponent<GeoffreyFireworksUI>();
				ui.ToggleTextureButtonGO = Btn("ToggleTextureButton", go.transform, 0f, -450f, text: "Switch pictures");
				ui.GuideTextGO = Label("GuideText", go.transform, null, "Touch the magician for fireworks!").gameObject;
				ui.GuideTextGO.transform.localPosition = new Vector3(0f, 500f, 0f);
				return go;
			});
			return root;
		}

		// The campaign upload interface of the Dot Day and pumpkin pages: Upload and History tabs, the submission screen
		// (name and caption inputs, upload button, its entry/uploading/success/failure steps) and the history list.
		static GameObject CampaignUI<T, TItem>(string name, string campaignCode, string secretKey, string previewField, string emptyLabelField)
			where T : MonoBehaviour where TItem : MonoBehaviour
		{
			GameObject go = Obj(name + "UI", null, typeof(UIWidget));
			// T supplies the UI behaviour and TItem the history entry; each Set names the field it
			// fills, so these strings must match fields on T and TItem.
			T ui = go.AddComponent<T>();
			Transform t = go.transform;
			// The Campaign sits on the UI object itself and carries the code and key the caller
			// passed.
			Campaign campaign = go.AddComponent<Campaign>();
			(campaign.campaignCode, campaign.campaignSecretKey) = (campaignCode, secretKey);
			Set(ui, "campaign", campaign);
			Set(ui, "uploadTabButtonGO", Tab("UploadTab", t, "Upload", -150f));
			Set(ui, "historyTabButtonGO", Tab("HistoryTab", t, "History", 150f));
			GameObject upload = Obj("UploadTabContents", t), history = Obj("HistoryTabContents", t);
			Set(ui, "uploadTabContentsGO", upload);
			Set(ui, "historyTabContentsGO", history);
			Set(ui, previewField, Add<UITexture>("Preview", upload.transform));
			// Only the Dot Day UI gets a Dot button; the pumpkin UI has just Submit.
			if (ui is DotDayUI) Set(ui, "dotButtonGO", Btn("DotButton", upload.transform, -150f, -450f, text: "Dot"));
			Set(ui, "submitButtonGO", Btn("SubmitButton", upload.transform, 150f, -450f, text: "Submit"));
			Set(ui, "submissionHistoryHolderGO", Obj("HistoryGrid", history.transform, typeof(UIGrid)));
			Set(ui, emptyLabelField, Label("NothingUploadedLabel", history.transform, null, "Nothing uploaded yet"));
			Set(ui, "submissionHistoryItemPrefabGO", Engine.BuildAsset(() =>
			{
				GameObject item = Obj(name + "Submission", null, typeof(UIWidget));
				TItem si = item.AddComponent<TItem>();
				// Both submission item types take their picture in a field named dotTexture.
				Set(si, "dotTexture", Add<UITexture>("SubmissionPicture", item.transform));
				Set(si, "nameLabel", Label("SubmissionName", item.transform));
				Set(si, "captionLabel", Label("SubmissionCaption", item.transform));
				Set(si, "codeLabel", Label("SubmissionCode", item.transform));
				Set(si, "viewOnlineButtonGO", Btn("ViewOnlineButton", item.transform, 0f, -60f, text: "View online"));
				return item;
			}));

			// The background covers a 720 by 1280 screen, and ResizeCollider runs after
			// SetDimensions so the collider matches that size.
			GameObject background = Obj("SubmissionBackground", t, typeof(UITexture), typeof(BoxCollider));
			background.GetComponent<UITexture>().SetDimensions(720, 1280);
			background.GetComponent<UITexture>().ResizeCollider();
			Set(ui, "blackBackground", background);
			GameObject screen = Obj("SubmissionScreen", t);
			Set(ui, "submissionScreenGO", screen);
			Set(ui, "closeSubmissionScreenButtonGO", Btn("CloseSubmissionButton", screen.transform, 250f, 400f, text: "Close"));
			GameObject entry = Obj("EntryGroup", screen.transform);
			Set(ui, "entryGroupGO", entry);
			// Each input calls the named method on the UI whenever its text changes; the name
			// input sits at y 200 and the caption at 100.
			Set(ui, "nameInput", TextInput("NameInput", entry.transform, ui, "OnNameChanged", 200f));
			Set(ui, "captionInput", TextInput("CaptionInput", entry.transform, ui, "OnCaptionChanged", 100f));
			Set(ui, "uploadButtonGO", Btn("UploadButton", entry.transform, 0f, -100f, text: "Upload"));
			// The uploading step is a lone label, and its GameObject is stored as the group.
			Set(ui, "uploadingGroupGO", Label("UploadingLabel", screen.transform, null, "Uploading...").gameObject);
			GameObject success = Obj("SuccessGroup", screen.transform), failure = Obj("FailureGroup", screen.transform);
			Label("SuccessLabel", success.transform, null, "Thank you! Your picture is uploaded.");
			Set(ui, "successGroupGO", success);
			Set(ui, "uploadThanksButtonGO", Btn("ThanksButton", success.transform, 0f, -100f, text: "OK"));
			Label("FailureLabel", failure.transform, null, "The upload did not work.");
			Set(ui, "failureGroupGO", failure);
			Set(ui, "tryAgainLaterButtonGO", Btn("TryAgainLaterButton", failure.transform, 0f, -100f, text: "Try again later"));
			return go;
		}

		static GameObject Tab(string name, Transform parent, string text, float x)
		{
			GameObject tab = Obj(name, parent, typeof(UITexture), typeof(BoxCollider));
			// The tabs sit on one row at y 560, with each collider fitted to its texture.
			tab.transform.localPosition = new Vector3(x, 560f, 0f);
			tab.GetComponent<UITexture>().ResizeCollider();
			Label(name + "Label", tab.transform, null, text);
			return tab;
		}

		static UIInput TextInput(string name, Transform parent, MonoBehaviour ui, string onChange, float y)
		{
			GameObject go = Obj(name, parent, typeof(UISprite), typeof(BoxCollider));
			go.transform.localPosition = new Vector3(0f, y, 0f);
			go.GetComponent<UISprite>().ResizeCollider();
			UIInput input = go.AddComponent<UIInput>();
			input.label = Label(name + "Label", go.transform);
			// EventDelegate names the method as a string, so a method of that name must exist on
			// ui for the change to reach it.
			input.onChange.Add(new EventDelegate(ui, onChange));
			return input;
		}
	}
}
