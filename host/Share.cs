// Page prefabs of the games pack's "sharing", "actions" and "actionsbox" pages, whose FSMs run the app's
// PlayMaker actions (with PlayMaker's built-in ones).
// sharing: its buttons make the shareable 1024x1024 card of a screenshot and save it (ShareImageButton), write the Block
//   model as ASCII and binary STL (STLButton), email the STL (EmailButton), submit the colouring to the "dotday" campaign
//   from the button's own Campaign (CampaignButton), paint the colouring through the style-transfer plug-in (StyleButton)
//   and load a picture from the gallery (GalleryButton); each reports its result as "sharing: ...".
// actions: as its scene begins, FSMs run the texture, render-texture, raycast and drag, gravity, layer and material,
//   pinning, download and miscellaneous actions and report "actions: ..."; KeepButton keeps the scene on the page
//   (remain, lock tracking, extended tracking), FrontCameraButton turns to the front camera.
// actionsbox: a box whose scene, as it begins, reports which of its sides are generated (the multi-page actions).
using System.IO;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	/// <summary>
	/// Registers three page builders by code. Each builder returns a page root whose buttons, FSMs
	/// and reports are wired while it is built.
	/// </summary>
	public static class Share
	{
		public static void Register()
		{
			Pages.Register("sharing", Sharing);
			Pages.Register("actions", Actions);
			Pages.Register("actionsbox", ActionsBox);
		}

		/// <summary>
		/// Makes a named FSM variable of type T and lets init set its starting value before it is
		/// added (the misc FSM starts n at 17 this way). It returns what AddVariable gives back,
		/// which callers then bind into actions.
		/// </summary>
		static T Var<T>(PlayMakerFSM fsm, string name, System.Action<T> init = null) where T : NamedVariable, new()
		{
			T v = new T { Name = name };
			init?.Invoke(v);
			return fsm.Fsm.AddVariable(v);
		}

		// States entered one after another on the event, each when the one before has finished.
		static void Chain(PlayMakerFSM fsm, string onEvent, params FsmStateAction[][] states)
		{
			// Idle is added before the steps. The steps are entered only through the global
			// transition on onEvent, which sends the FSM to Step0 each time the event arrives,
			// even midway through the chain.
			fsm.Fsm.AddState("Idle");
			for (int i = 0; i < states.Length; i++)
			{
				// Steps are named Step0, Step1 and so on. The actions page's camera FSM adds its
				// own global transition to "Step0", so it depends on this naming.
				FsmState s = fsm.Fsm.AddState("Step" + i, states[i]);
				// Only the last step gets no FINISHED transition, so the chain stops there. With
				// three steps, Step0 goes to Step1, Step1 goes to Step2, and Step2 stays.
				if (i + 1 < states.Length) s.AddTransition("FINISHED", "Step" + (i + 1));
			}
			fsm.Fsm.AddGlobalTransition(onEvent, "Step0");
		}

		/// <summary>
		/// Places a button at (x, y) under parent, carrying an FSM named after it. The button's
		/// NGUIEventsToFSM is pointed at that FSM, which callers chain on "OnPress".
		/// </summary>
		static PlayMakerFSM ButtonFsm(string name, Transform parent, float x, float y)
		{
			GameObject button = Button(name, parent);
			button.transform.localPosition = new Vector3(x, y, 0f);
			PlayMakerFSM fsm = Pages.Fsm(button, name);
			button.AddComponent<NGUIEventsToFSM>().fsm = fsm;
			return fsm;
		}

		/// <summary>
		/// Groups actions into one state's list, so each S(...) passed to Chain is one step.
		/// </summary>
		static FsmStateAction[] S(params FsmStateAction[] actions) => actions;
		/// <summary>
		/// Builds a Report that formats each {n} of text with the n-th value. Report finishes as
		/// soon as it enters, so a chain moves on past it.
		/// </summary>
		static Report Say(string text, params NamedVariable[] values) => new Report { text = text, values = values };
		/// <summary>
		/// Points an action at go itself rather than at the FSM's owner.
		/// </summary>
		static FsmOwnerDefault On(GameObject go) => new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = new FsmGameObject { Value = go } };

		// A cube of the given edge standing on the page: 8 corners, 12 triangles.
		static GameObject Block(Transform parent, float edge)
		{
			GameObject block = Obj("Block", parent);
			// The cube spans x and z from -edge/2 to edge/2 and y from 0 to edge, so it rests on
			// the page plane. With edge 40, the corners run from (-20, 0, -20) to (20, 40, 20).
			float h = edge / 2;
			Mesh mesh = new Mesh { name = "Block" };
			// Vertices 0 to 3 are the bottom square and 4 to 7 are the top square, each going
			// round in the same order.
			mesh.vertices = new[]
			{
				new Vector3(-h, 0, -h), new Vector3(h, 0, -h), new Vector3(h, 0, h), new Vector3(-h, 0, h),
				new Vector3(-h, edge, -h), new Vector3(h, edge, -h), new Vector3(h, edge, h), new Vector3(-h, edge, h),
			};
			// Twelve triangles as 36 indices, two per face: bottom, top, then the four sides. The
			// top pair lists its corners in the reverse turn of the bottom pair (4, 6, 5 against
			// 0, 1, 2), so the two faces point opposite ways.
			mesh.triangles = new[] { 0, 1, 2, 0, 2, 3, 4, 6, 5, 4, 7, 6, 0, 4, 5, 0, 5, 1, 1, 5, 6, 1, 6, 2, 2, 6, 7, 2, 7, 3, 3, 7, 4, 3, 4, 0 };
			// Normals are computed from the triangles. Because the eight corners are shared
			// between faces, each normal is averaged over the faces meeting at it.
			mesh.RecalculateNormals();
			block.AddComponent<MeshFilter>().sharedMesh = mesh;
			// Each Block gets a new Standard-shader material rather than a shared one.
			block.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "BlockMaterial" };
			return block;
		}

		// The card's frame: a white border and caption box (ShareableImageCreator's text box) round a clear middle.
		static Texture2D CardFrame()
		{
			// The texture is 1024 by 1024 to match the card. RGBA32 lets the middle be fully
			// transparent, and the texture has no mipmaps.
			Texture2D frame = new Texture2D(1024, 1024, TextureFormat.RGBA32, false) { name = "CardFrame" };
			Color32[] px = new Color32[1024 * 1024];
			for (int i = 0; i < px.Length; i++)
			{
				// Pixel i sits at column i % 1024 and row i / 1024. SetPixels32 counts rows from
				// the bottom, so i = 1024 is column 0 of the second row from the bottom.
				int x = i % 1024, y = i / 1024;
				// The caption box covers columns 318 to 701 (384 wide) and rows 23 to 84 counted
				// from the bottom (62 high), which are rows 939 to 1000 counted from the top.
				bool box = x >= 318 && x < 702 && y >= 1024 - 939 - 62 && y < 1024 - 939;
				// A pixel is border when its distance to the nearest edge is under 24. At (10,
				// 500) that distance is 10, so the pixel is white; at (512, 512) it is 511, so the
				// pixel is clear.
				px[i] = box || Mathf.Min(Mathf.Min(x, y), Mathf.Min(1023 - x, 1023 - y)) < 24 ? new Color32(255, 255, 255, 255) : new Color32(0, 0, 0, 0);
			}
			frame.SetPixels32(px);
			// Apply pushes the pixel array into the texture used for drawing; until then the frame
			// would not show these pixels.
			frame.Apply();
			return frame;
		}

		static GameObject Sharing()
		{
			const string code = "sharing";
			// PlainModel returns a page root with a ColARPageInfo whose uiPrefabGO holds the
			// page's interface. The buttons go there, while the scene-side FSMs go on the root.
			GameObject root = Pages.PlainModel(code);
			// A 40-unit cube that both the STL step and the email step write out.
			GameObject block = Block(root.transform, 40f);
			Transform ui = root.GetComponent<ColARPageInfo>().uiPrefabGO.transform;

			PlayMakerFSM card = ButtonFsm("ShareImageButton", ui, -240f, -420f);
			// shot holds the grabbed screenshot and image holds the finished card. Because both
			// are FSM variables, later actions and the report read what earlier ones stored.
			FsmTexture shot = Var<FsmTexture>(card, "shot"), image = Var<FsmTexture>(card, "card");
			Texture2D font = new Texture2D(100, 100) { name = "CardFont" }, frame = CardFrame();
			// Handed to CreateShareableImage as the font map alongside the font texture, for
			// drawing the card's text.
			TextAsset map = new TextAsset("B\t22\ra\t16\rr\t10\rn\t16\r \t8\r");
			// Two steps: the first grabs the screenshot. The second composes the card over it,
			// saves it as a PNG named sharing_card and reports, and it starts only after the first
			// has finished.
			Chain(card, "OnPress",
				S(new GrabScreenshot { ScreenshotTexture = shot }),
				S(new CreateShareableImage { ShareableImage = image, ShareableImageMaterial = new Material(Shader.Find("Unlit/Transparent")), FontTexture = font, FontMap = map, BackgroundImage = shot, ForegroundImage = frame, Text = "Barn" },
					new SaveScreenshot { TextureToSave = image, Filename = "sharing_card", fileType = SaveScreenshot.FileType.PNG },
					Say("sharing: screenshot {0}, shareable image {1} saved", shot, image)));

			// The model is the scene's, so the buttons ask the scene's FSMs to write and send it.
			Chain(ButtonFsm("STLButton", ui, -80f, -420f), "OnPress", S(new BroadcastEvent { eventName = "WriteSTL" }));
			// Lives on the page root rather than on a button, and runs when the STL button's chain
			// broadcasts WriteSTL.
			PlayMakerFSM stl = Pages.Fsm(root, code + " STL");
			FsmString asciiPath = Var<FsmString>(stl, "ascii"), binaryPath = Var<FsmString>(stl, "binary");
			// Both files come from the same block in one state: ASCII to sharing.stl and binary to
			// sharing_binary.stl. Each action stores its output path for the report.
			Chain(stl, "WriteSTL", S(
				new GenerateSTLFile { _gameObject = block, useAscii = true, Filename = "sharing.stl", OutputFilePath = asciiPath },
				new GenerateSTLFile { _gameObject = block, useAscii = false, Filename = "sharing_binary.stl", OutputFilePath = binaryPath },
				Say("sharing: STL written to {0} and {1}", asciiPath, binaryPath)));

			Chain(ButtonFsm("EmailButton", ui, 80f, -420f), "OnPress", S(new BroadcastEvent { eventName = "EmailSTL" }));
			// Writes the ASCII STL again before sending, so the mail carries the block as it is
			// now and does not need the STL button to have been pressed.
			PlayMakerFSM email = Pages.Fsm(root, code + " email");
			FsmString stlPath = Var<FsmString>(email, "stl");
			// The path stored by the first action is the attachment path the second action reads.
			Chain(email, "EmailSTL", S(
				new GenerateSTLFile { _gameObject = block, useAscii = true, Filename = "sharing.stl", OutputFilePath = stlPath },
				new SendEmail { emailAddress = "family@example.com", subject = "My barn", body = "A model of my colouring to print", attachmentPath = stlPath, attachmentFilename = "sharing.stl", mimeType = "model/stl" },
				Say("sharing: email with {0} handed to the phone", stlPath)));

			PlayMakerFSM submit = ButtonFsm("CampaignButton", ui, 240f, -420f);
			// The campaign code and its key are set on this component on the button's object, not
			// on the submitting action.
			Campaign campaign = submit.gameObject.AddComponent<Campaign>();
			(campaign.campaignCode, campaign.campaignSecretKey) = ("dotday", "dotday-secret");
			FsmTexture colouring = Var<FsmTexture>(submit, "colouring");
			// Takes the page's current colouring and submits it in the same state. The outcome
			// comes back as the submitted or refused event, which the global transitions below
			// turn into the two logging states.
			Chain(submit, "OnPress", S(new GetActiveColoringPageTexture { texture = colouring },
				new SubmitCampaignImage { texture = colouring, endUserName = "Ana", endUserDescription = "My barn", submissionSuccessEvent = new FsmEvent("submitted"), submissionFailureEvent = new FsmEvent("refused") }));
			submit.Fsm.AddState("Submitted", Pages.Log("sharing: campaign submission stored"));
			submit.Fsm.AddState("Refused", Pages.Log("sharing: campaign submission refused"));
			// Because these transitions are global, either event reaches its state from wherever
			// the FSM is, including after a later press.
			submit.Fsm.AddGlobalTransition("submitted", "Submitted").AddGlobalTransition("refused", "Refused");

			PlayMakerFSM style = ButtonFsm("StyleButton", ui, -160f, -540f);
			NeuralStyleTransfer painter = style.gameObject.AddComponent<NeuralStyleTransfer>();
			// The style-transfer component reports back by sending NewPainting to this same FSM.
			painter.onNewPaintingPlayMakerEvent = new[] { new NeuralStyleTransfer.PlaymakerNewPaintingReadyCallback { FSM = style, EventName = "NewPainting" } };
			FsmTexture source = Var<FsmTexture>(style, "source"), painting = Var<FsmTexture>(style, "painting");
			Chain(style, "OnPress", S(new GetActiveColoringPageTexture { texture = source },
				new CallMethod { behaviour = painter, methodName = "DoStyleTransfer", parameters = new NamedVariable[] { source, new FsmString { Value = "styles/crayon.model" } } }));
			// GetEventInfo copies the texture carried by the NewPainting event into painting
			// before the report shows both sizes.
			style.Fsm.AddState("Painted", new GetEventInfo { textureData = painting }, Say("sharing: painting {0} of {1}", painting, source));
			style.Fsm.AddGlobalTransition("NewPainting", "Painted");

			PlayMakerFSM gallery = ButtonFsm("GalleryButton", ui, 160f, -540f);
			LoadImageFromGallery loader = gallery.gameObject.AddComponent<LoadImageFromGallery>();
			// The loader sends one of three events to this FSM, and each maps to its own state
			// below.
			loader.SuccessCallbackEvent = new LoadImageFromGallery.FSMEvent { fsm = gallery, eventName = "PictureLoaded" };
			loader.FileDoesntExistEvent = new LoadImageFromGallery.FSMEvent { fsm = gallery, eventName = "NoPicture" };
			loader.PermissionFailedEvent = new LoadImageFromGallery.FSMEvent { fsm = gallery, eventName = "NoPermission" };
			FsmTexture picture = Var<FsmTexture>(gallery, "picture");
			// RequestImage only starts the request; the outcome arrives later as PictureLoaded,
			// NoPicture or NoPermission.
			Chain(gallery, "OnPress", S(new CallMethod { behaviour = loader, methodName = "RequestImage" }));
			gallery.Fsm.AddState("Loaded", new GetEventInfo { textureData = picture }, Say("sharing: picture from the gallery {0}", picture));
			gallery.Fsm.AddState("Missing", Pages.Log("sharing: no picture picked"));
			gallery.Fsm.AddState("Denied", Pages.Log("sharing: no access to the gallery"));
			gallery.Fsm.AddGlobalTransition("PictureLoaded", "Loaded").AddGlobalTransition("NoPicture", "Missing").AddGlobalTransition("NoPermission", "Denied");
			return root;
		}

		// content.json's box [width, depth, height] as the trackable holds it: x width, y height, z depth.
		static GameObject ActionsBox()
		{
			const string code = "actionsbox";
			// By the mapping above this is width 80, height 120 and depth 60, which is [80, 60,
			// 120] in content.json's order.
			GameObject root = Pages.Box(code, new Vector3(80f, 120f, 60f));
			PlayMakerFSM box = Pages.Fsm(root, code + " sides");
			FsmBool left = Var<FsmBool>(box, "left"), top = Var<FsmBool>(box, "top");
			// One state reads which sides are generated, reports, then asks about the left side
			// alone. trueEvent is the only event set, so LeftDone is reached only when that side
			// is generated.
			Chain(box, "begin", S(new MultiPageGetGeneratedSides { pageCode = code, LeftGenerated = left, TopGenerated = top }, Say("actions: box left side generated {0}, top {1}", left, top),
				new MultiPageIsSideGenerated { pageCode = code, Side = ColARMultiPage.enumSides.Left, trueEvent = new FsmEvent("leftDone") }));
			box.Fsm.AddState("LeftDone", Pages.Log("actions: box left side is generated"));
			box.Fsm.AddGlobalTransition("leftDone", "LeftDone");
			return root;
		}

		static GameObject Actions()
		{
			const string code = "actions";
			GameObject root = Pages.PlainModel(code);
			ColARPageInfo info = root.GetComponent<ColARPageInfo>();
			// Relies on PlainModel's root having a direct child named Model; without one, Find
			// returns null and reading gameObject throws.
			GameObject model = root.transform.Find("Model").gameObject;
			// The texture, render-texture and pinning managers sit on the page root. The texture
			// actions name the PageTextureManager directly, and the pinning manager pins the
			// model.
			PageTextureManager textures = root.AddComponent<PageTextureManager>();
			root.AddComponent<PageRenderTextureManager>();
			PagePinningManager pinning = root.AddComponent<PagePinningManager>();
			pinning.PinnableContent = model;

			PlayMakerFSM tex = Pages.Fsm(root, code + " textures");
			FsmTexture t1 = Var<FsmTexture>(tex, "t1"), t2 = Var<FsmTexture>(tex, "t2"), t3 = Var<FsmTexture>(tex, "t3"), clone = Var<FsmTexture>(tex, "clone"), last = Var<FsmTexture>(tex, "last");
			FsmObject o1 = Var<FsmObject>(tex, "o1"), o2 = Var<FsmObject>(tex, "o2");
			FsmBool exists = Var<FsmBool>(tex, "exists");
			FsmString dataPath = Var<FsmString>(tex, "dataPath");
			// Step0 passes the colouring through object and texture variables twice, clones it,
			// reports, destroys the clone, reads the last colouring, reports and destroys that.
			// Step1 waits 0.1 s before Step2 reports again, where a destroyed texture shows as
			// none.
			Chain(tex, "begin",
				S(new GetActiveColoringPageTexture { texture = t1 }, new ConvertFsmTextureToFsmObject { Texture = t1, TextureObject = o1 },
					new ConvertFsmObjectToFsmTexture { TextureObject = o1, Texture = t2 }, new GetFSMTextureValue { texture = t2, objectVariable = o2 },
					new SetFSMTextureValue { objectVariable = o2, texture = t3 }, new PageTextureManagerCloneTexture { pageTextureManager = textures, TextureToClone = t3, ClonedTexture = clone },
					Say("actions: colouring {0} passed on as {1}, cloned {2}", t1, t3, clone), new PageTextureManagerDestroyTexture { pageTextureManager = textures, TextureToDestroy = clone },
					new GetColoringPageLastTexture { pageCode = code, texture = last }, new GetColoringPageLastTextureExists { pageCode = code, Exists = exists },
					new GetColoringPageDataPath { pageCode = code, dataPath = dataPath }, Say("actions: last colouring {0} exists {1}, page data in {2}", last, exists, dataPath),
					new DestroyTexture { TextureToDestroy = last }),
				S(new Wait { time = 0.1f }),
				S(Say("actions: after destroying, clone {0}, last colouring {1}", clone, last)));

			PlayMakerFSM rts = Pages.Fsm(root, code + " render textures");
			FsmTexture rt = Var<FsmTexture>(rts, "rt"), rt2 = Var<FsmTexture>(rts, "rt2");
			// Creates a 64 by 32 render texture under the id paint, finds it again by id, releases
			// it, then looks it up once more. That last lookup sends gone, which leads to the Gone
			// state.
			Chain(rts, "begin", S(new CreateOrGetPageManagedRenderTexture { id = "paint", width = 64, height = 32, texture = rt },
				new GetPageManagedRenderTexture { id = "paint", texture = rt2 }, Say("actions: render texture {0} made, {1} found", rt, rt2),
				new ReleasePageManagedRenderTexture { id = "paint" }, new GetPageManagedRenderTexture { id = "paint", failure = new FsmEvent("gone") }));
			rts.Fsm.AddState("Gone", Pages.Log("actions: render texture released"));
			rts.Fsm.AddGlobalTransition("gone", "Gone");

			PlayMakerFSM ray = Pages.Fsm(root, code + " raycast");
			FsmBool hit = Var<FsmBool>(ray, "hit"), hit2 = Var<FsmBool>(ray, "hit2");
			FsmGameObject hitObject = Var<FsmGameObject>(ray, "hitObject");
			FsmVector3 point = Var<FsmVector3>(ray, "point");
			FsmFloat across = Var<FsmFloat>(ray, "across"), up = Var<FsmFloat>(ray, "up");
			// The first ray stores whether it hit, what it hit and where. That hit point serves as
			// the touch-down point of both drags, which are measured to screen points 100 px right
			// of the ray's start (460 against 360) and 50 px below it (590 against 640).
			Chain(ray, "begin", S(new RaycastFromScreen { fromPosition = new Vector2(360f, 640f), storeDidHit = hit, storeHitObject = hitObject, storeHitPoint = point },
				new RaycastFromScreen { fromPosition = new Vector2(5f, 5f), storeDidHit = hit2 },
				Say("actions: ray from the centre hit {0} {1} at {2}, from the corner hit {3}", hit, hitObject, point, hit2),
				new GetDragAmount { gameObject = On(model), touchDownWorldPosition = point, currentTouchScreenPosition = new Vector2(460f, 640f), dragAmount = across },
				new GetDragAmountVertical { gameObject = On(model), touchDownWorldPosition = point, currentTouchScreenPosition = new Vector2(360f, 590f), dragAmount = up },
				Say("actions: drag 100 px right {0}, 50 px down {1}", across, up)));

			PlayMakerFSM gravity = Pages.Fsm(root, code + " gravity");
			FsmVector3 g = Var<FsmVector3>(gravity, "g");
			FsmEnum orientation = Var<FsmEnum>(gravity, "orientation");
			FsmBool lying = Var<FsmBool>(gravity, "lying"), gyro = Var<FsmBool>(gravity, "gyro");
			Chain(gravity, "begin", S(new GetGravityVectorWRTPage { GravityVector = g }, new GetPageOrientationWRTGravity { Orientation = orientation, isLayingDown = lying },
				new SystemSupportsGyro { SupportsGyro = gyro }, Say("actions: gravity on the page {0}, page {1}, lying down {2}, gyro {3}", g, orientation, lying, gyro)));

			GameObject decor = Obj("Decor", root.transform);
			GameObject star = Obj("Star", decor.transform);
			Renderer modelRenderer = model.GetComponent<Renderer>();
			PlayMakerFSM looks = Pages.Fsm(root, code + " layers and materials");
			FsmInt layer = Var<FsmInt>(looks, "layer");
			FsmFloat blend = Var<FsmFloat>(looks, "blend"), mode = Var<FsmFloat>(looks, "mode");
			FsmObject own = Var<FsmObject>(looks, "own");
			// Decor and its children go to layer 9, read back from its child Star. The page
			// materials get _Blend 0.5, read back from materialsToTexture[0]. The model gets _Mode
			// 3, read back through Renderer.material, the renderer's own instance.
			Chain(looks, "begin", S(new SetLayerRecursive { gameObject = On(decor), layer = 9, children = true }, new GetProperty { target = star, property = "layer", store = new FsmVar(layer) },
				new SetColARPageMaterialsFloat { pageInfo = info, namedFloat = "_Blend", floatValue = 0.5f },
				new CallMethod { behaviour = info.materialsToTexture[0], methodName = "GetFloat", parameters = new NamedVariable[] { new FsmString { Value = "_Blend" } }, storeResult = new FsmVar(blend) },
				new SetMaterialInt { gameObject = On(model), namedInt = "_Mode", intValue = 3 }, new GetProperty { target = modelRenderer, property = "material", store = new FsmVar(own) },
				new CallMethod { behaviour = own, methodName = "GetFloat", parameters = new NamedVariable[] { new FsmString { Value = "_Mode" } }, storeResult = new FsmVar(mode) },
				Say("actions: star layer {0}, page materials _Blend {1}, model's own material _Mode {2}", layer, blend, mode)));

			// Shared by the prefab's content and the materials-to-texture list, so reading its
			// mainTexture after PinFromPrefab shows the texture that pinning gave it.
			Material pinnableMaterial = new Material(Shader.Find("Standard")) { name = "PinnableMaterial" };
			GameObject prefab = Engine.BuildAsset(() =>
			{
				// A template built through BuildAsset, with its own PagePinningManager whose
				// pinnable content is the PinnableBlock child.
				GameObject p = new GameObject(code + "Pinnable");
				GameObject content = Obj("PinnableBlock", p.transform);
				p.AddComponent<PagePinningManager>().PinnableContent = content;
				content.AddComponent<MeshRenderer>().sharedMaterial = pinnableMaterial;
				return p;
			});
			PlayMakerFSM pin = Pages.Fsm(root, code + " pinning");
			FsmBool pinned = Var<FsmBool>(pin, "pinned"), unpinned = Var<FsmBool>(pin, "unpinned");
			FsmTexture pinnedTexture = Var<FsmTexture>(pin, "pinnedTexture");
			// Pins and unpins the page, reading the pinned state after each. It then sets the
			// prefab, its materials and the texture file (pages/actions/actions_last.png under the
			// data folder), pins from the prefab, reads the material's texture and cleans up, all
			// in one state.
			Chain(pin, "begin", S(new PinningManagerPin { doPin = true }, new GetIsPinned { storeResult = pinned }, new PinningManagerPin { doPin = false }, new GetIsPinned { storeResult = unpinned },
				new SetPinnableManagerPrefab { gamePrefab = prefab }, new SetPinnableManagerPrefabMaterialsToTexture { materials = new FsmArray { Values = new object[] { pinnableMaterial } } },
				new SetPinnableManagerPrefabTextureFilename { texturefilename = Path.Combine(Engine.DataFolder, "pages", code, code + "_last.png") }, new PinFromPrefab(),
				new GetProperty { target = pinnableMaterial, property = "mainTexture", store = new FsmVar(pinnedTexture) }, new CleanupPinFromPrefab(),
				Say("actions: pinned {0}, then {1}; the prefab copy pinned with a colouring of {2}", pinned, unpinned, pinnedTexture)));

			PlayMakerFSM download = Pages.Fsm(root, code + " download");
			// This is both the download target and the file the Downloaded state checks. The
			// second check looks for the same path with .missing appended, a file nothing here
			// writes.
			string file = Path.Combine(Engine.DataFolder, "Downloads", "catalog.xml");
			FsmBool got = Var<FsmBool>(download, "got"), missing = Var<FsmBool>(download, "missing");
			// The file checks run only in the Downloaded state, which is reached when DownloadFile
			// raises downloaded.
			Chain(download, "begin", S(new DownloadFile { url = Scenes.host.ServerUrl + "catalog.xml", pathToSaveTo = file, fileDescription = "Catalog copy", DownloadComplete = new FsmEvent("downloaded") }));
			download.Fsm.AddState("Downloaded", new CheckFileExists { filename = file, DoesExist = got }, new CheckFileExists { filename = file + ".missing", DoesExist = missing },
				Say("actions: downloaded, file exists {0}, missing file exists {1}", got, missing));
			download.Fsm.AddGlobalTransition("downloaded", "Downloaded");

			GameObject probe = Obj("Probe", root.transform), sparkles = Obj("Sparkles", root.transform), music = Obj("Music", root.transform), canvas = Obj("Canvas", root.transform);
			probe.transform.localPosition = new Vector3(30f, 0f, 0f);
			GameObject[] marks = new GameObject[3];
			// Marks sit at x = -60, -20 and 20. The probe at x = 30 is 10 from Mark2, 50 from
			// Mark1 and 90 from Mark0, so Mark2 is its nearest mark.
			for (int i = 0; i < 3; i++) (marks[i] = Obj("Mark" + i, root.transform)).transform.localPosition = new Vector3(-60f + 40f * i, 0f, 0f);
			ParticleSystem ps = sparkles.AddComponent<ParticleSystem>();
			AudioSource audio = music.AddComponent<AudioSource>();
			// 44100 * 20 samples at 44100 Hz in one channel make a 20-second clip, still playing
			// after the 1.5-second wait below.
			audio.clip = AudioClip.Create("ActionsMusic", 44100 * 20, 1, 44100, false);
			audio.playOnAwake = true;
			Canvas uiCanvas = canvas.AddComponent<Canvas>();
			PlayMakerFSM misc = Pages.Fsm(root, code + " misc");
			// n starts at 17 through the init callback. IntMod takes it mod 5 in place, so the
			// report shows 2.
			FsmInt n = Var<FsmInt>(misc, "n", v => v.Value = 17), hash = Var<FsmInt>(misc, "hash"), nearest = Var<FsmInt>(misc, "nearest");
			FsmBool emitting = Var<FsmBool>(misc, "emitting");
			FsmGameObject managerGO = Var<FsmGameObject>(misc, "managerGO");
			FsmObject manager = Var<FsmObject>(misc, "manager"), arCamera = Var<FsmObject>(misc, "arCamera"), canvasCamera = Var<FsmObject>(misc, "canvasCamera");
			FsmFloat played = Var<FsmFloat>(misc, "played");
			// Step0 runs the checks and reports, Step1 waits 1.5 s, and Step2 reads how far the
			// music, which plays on awake, has got.
			Chain(misc, "begin",
				S(new IntMod { intVariable = n, modValue = 5 }, new GetAnimatorHash { inputString = "Jump", storeHash = hash },
					new MinDistArray { gameObject = probe, array = new FsmArray { Values = marks }, minDistIdxValue = nearest },
					new EnableParticleEmission { ownerGO = sparkles, enableEmission = false }, new GetProperty { target = ps, property = "enableEmission", store = new FsmVar(emitting) },
					new GetQuiverManager { storeQuiverManager = managerGO, objQuiverManager = manager }, new GetProperty { target = manager, property = "ARCamera", store = new FsmVar(arCamera) },
					new SetUnityUICanvasWorldCamera { canvas = uiCanvas, camera = arCamera }, new GetProperty { target = uiCanvas, property = "worldCamera", store = new FsmVar(canvasCamera) },
					Say("actions: 17 mod 5 is {0}, hash of Jump {1}, nearest mark {2}, sparkles emitting {3}, manager {4}, canvas camera {5}", n, hash, nearest, emitting, managerGO, canvasCamera)),
				S(new Wait { time = 1.5f }),
				S(new GetAudioPosition { gameObject = On(music), storeResult = played }, Say("actions: music played for {0} s", played)));

			PlayMakerFSM camera = Pages.Fsm(root, code + " camera");
			FsmBool front = Var<FsmBool>(camera, "front");
			Chain(camera, "begin", S(new GetCameraDirection { isFrontFacing = front }, Say("actions: front camera {0}", front)));
			// Re-enters Step0 whenever CameraDirectionChanged arrives, so the front-camera state
			// is reported again. Step0 is the name Chain gives the first step.
			camera.Fsm.AddGlobalTransition("CameraDirectionChanged", "Step0");

			Transform ui = info.uiPrefabGO.transform;
			// One state keeps the scene on the actions page, locks its tracking and turns on
			// extended tracking. Remaining on the page is not reset when tracking of the page is
			// found again.
			Chain(ButtonFsm("KeepButton", ui, -160f, -420f), "OnPress", S(new SetRemainOnPage { pageCode = code, remain = true, resetWhenPageTrackingFound = false },
				new SetLockPageTracking { pageCode = code, lockTracking = true }, new SetVuforiaExtendedTracking { pageCode = code, enableExtendedTracking = true }, Pages.Log("actions: kept on the page")));
			// Only sets the camera direction. If that raises CameraDirectionChanged, the camera
			// FSM reports the new direction.
			Chain(ButtonFsm("FrontCameraButton", ui, 160f, -420f), "OnPress", S(new SetCameraDirection { cameraDirectionFront = true }));
			return root;
		}
	}
}
