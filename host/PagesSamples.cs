// The sample pages' prefabs (stubs/Server/content/content.json): the farm pack (farm01 a plain page; farm02 a page whose
// scene can be pinned off the page, switches the camera and carries a gyro camera; box01 a box), the space pack's pages,
// and from the games pack the colour-analysis bear and pukeko (the home screen shows its last colouring).
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	public static partial class Pages
	{
		internal static void RegisterSamplePages()
		{
			Register("farm01", () => PlainModel("farm01"));
			Register("farm02", Farm02);
			// content.json's box [width, depth, height] as the trackable holds it: x width, y height, z depth.
			Register("box01", () => Box("box01", new Vector3(80f, 120f, 60f)));
			Register("space01", () => PlainModel("space01"));
			Register("space02", () => PlainModel("space02"));
			Register("pukeko", () => PlainModel("pukeko"));
			Register("colouranalysisbear", ColourAnalysisBear);
		}

		// Its UI: PinButton pins or unpins the scene, PinPrefabButton readies a stand-alone copy of the model to pin instead,
		// CleanupPinButton drops it, SwitchCameraButton turns to the other camera, GyroButton hands the page's GyroCamera to its
		// GyroCameraController, WhereButton logs "farm02: model at P turned A scale S; viewing camera NAME turned A". It logs
		// "farm02: pinned"/"unpinned", "farm02: gyro camera off" (DeactivateGyroCamera) and "farm02: front camera True/False"
		// as the scene begins and when the camera direction changes.
		static GameObject Farm02()
		{
			const string code = "farm02";
			GameObject root = PlainModel(code);
			GameObject model = root.transform.Find("Model").gameObject;
			PagePinningManager pin = root.AddComponent<PagePinningManager>();
			pin.PinnableContent = model;
			PinEvents(model, code);

			PlayMakerFSM camera = Fsm(root, code + " camera");
			FsmBool front = camera.Fsm.AddVariable(new FsmBool { Name = "front" });
			camera.Fsm.AddState("Idle");
			camera.Fsm.AddState("Direction", new GetCameraDirection { isFrontFacing = front },
				new ConsoleDebugLogPlayMaker { info = new FsmVar(front), optionalPrefix = new FsmString { Value = code + ": front camera " } });
			camera.Fsm.AddGlobalTransition("begin", "Direction").AddGlobalTransition("CameraDirectionChanged", "Direction");

			GameObject prefab = Engine.BuildAsset(() =>
			{
				GameObject p = new GameObject(code + "Pinnable");
				GameObject content = Obj("PinnableModel", p.transform);
				PagePinningManager m = p.AddComponent<PagePinningManager>();
				m.PinnableContent = content;
				m.MaterialsToTexture.Add(Model("Model", content.transform, Size(code), 0f));
				PinEvents(content, code + " prefab");
				return p;
			});
			// The page's own camera above the tractor, looking down at it, which its GyroCameraController takes over from the AR camera.
			Camera gyroCamera = Obj("GyroCamera", root.transform, typeof(Camera)).GetComponent<Camera>();
			gyroCamera.enabled = false;
			gyroCamera.transform.localPosition = new Vector3(0f, 300f, -300f);
			gyroCamera.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
			GyroCameraController gyro = root.AddComponent<GyroCameraController>();
			gyro.FadeTextureShader = Shader.Find("Unlit/Transparent");
			PlayMakerFSM gyroEvents = Fsm(root, code + " gyro camera");
			gyroEvents.Fsm.AddState("Idle");
			gyroEvents.Fsm.AddState("On", new CallMethod { behaviour = new FsmObject { Value = gyro }, methodName = "ActivateGyroCamera", parameters = new NamedVariable[] { new FsmObject { Value = gyroCamera } } });
			gyroEvents.Fsm.AddState("Off", Log(code + ": gyro camera off"));
			gyroEvents.Fsm.AddState("Where", Where(model, code));
			gyroEvents.Fsm.AddGlobalTransition("ActivateGyroCamera", "On").AddGlobalTransition("DeactivateGyroCamera", "Off").AddGlobalTransition("WhereIsModel", "Where");

			Transform ui = root.GetComponent<ColARPageInfo>().uiPrefabGO.transform;
			GameObject[] buttons =
			{
				FsmButton("PinButton", ui, new PinningManagerTogglePin()),
				FsmButton("PinPrefabButton", ui, new SetPinnableManagerPrefab { gamePrefab = new FsmGameObject { Value = prefab } }, new PinFromPrefab()),
				FsmButton("CleanupPinButton", ui, new CleanupPinFromPrefab()),
				FsmButton("SwitchCameraButton", ui, new ToggleCameraDirection()),
				FsmButton("GyroButton", ui, new BroadcastEvent { eventName = "ActivateGyroCamera" }),
				FsmButton("WhereButton", ui, new BroadcastEvent { eventName = "WhereIsModel" }),
			};
			for (int i = 0; i < buttons.Length; i++) buttons[i].transform.localPosition = new Vector3(-240f + 160f * (i % 4), -500f + 120f * (i / 4), 0f);
			return root;
		}

		// Logs where the model is (position, angles, scale in the world) and which camera views it, turned how.
		static FsmStateAction[] Where(GameObject model, string code)
		{
			FsmObject manager = new FsmObject(), camera = new FsmObject(), cameraTransform = new FsmObject();
			FsmVector3 at = new FsmVector3(), turned = new FsmVector3(), scale = new FsmVector3(), view = new FsmVector3();
			FsmObject t = new FsmObject { Value = model.transform };
			return new FsmStateAction[]
			{
				new GetProperty { target = t, property = "position", store = new FsmVar(at) }, new GetProperty { target = t, property = "eulerAngles", store = new FsmVar(turned) },
				new GetProperty { target = t, property = "lossyScale", store = new FsmVar(scale) }, new GetQuiverManager { objQuiverManager = manager },
				new GetProperty { target = manager, property = "CurrentViewingCamera", store = new FsmVar(camera) },
				new GetProperty { target = camera, property = "transform", store = new FsmVar(cameraTransform) },
				new GetProperty { target = cameraTransform, property = "eulerAngles", store = new FsmVar(view) },
				new Report { text = code + ": model at {0} turned {1} scale {2}; viewing camera {3} turned {4}", values = new NamedVariable[] { at, turned, scale, camera, view } },
			};
		}

		static void PinEvents(GameObject content, string name)
		{
			PlayMakerFSM fsm = Fsm(content, name + " pinning");
			fsm.Fsm.AddState("Idle");
			fsm.Fsm.AddState("Pinned", Log(name + ": pinned"));
			fsm.Fsm.AddState("Unpinned", Log(name + ": unpinned"));
			fsm.Fsm.AddGlobalTransition("ObjectPinned", "Pinned").AddGlobalTransition("ObjectUnpinned", "Unpinned");
		}

		// The colours of the captured page counted over its left and right halves and sampled near its top left; the
		// capture button reports on the captured texture.
		static GameObject ColourAnalysisBear()
		{
			const string code = "colouranalysisbear";
			GameObject root = PlainModel(code);
			ColARPageInfo info = root.GetComponent<ColARPageInfo>();
			info.UsesColourAnalysis = true;
			ColourAnalyzer analyzer = root.AddComponent<ColourAnalyzer>();
			analyzer.masks = new[] { HalfMask(true), HalfMask(false) };
			foreach ((string name, Color colour) in new[] { ("red", Color.red), ("green", Color.green), ("blue", Color.blue), ("yellow", Color.yellow) })
				analyzer.colourRecogniser.colourModels.Add(new ColourRecogniser.ColourModel { name = name, colour = colour, tolerance = 0.3f });

			PlayMakerFSM fsm = Fsm(root, code + " analysis");
			FsmFloat redLeft = fsm.Fsm.AddVariable(new FsmFloat { Name = "redLeft" });
			FsmFloat redRight = fsm.Fsm.AddVariable(new FsmFloat { Name = "redRight" });
			FsmColor sample = fsm.Fsm.AddVariable(new FsmColor { Name = "sample" });
			fsm.Fsm.AddState("Idle");
			fsm.Fsm.AddState("Analyse",
				Share(root, 0, "red", redLeft), Share(root, 1, "red", redRight),
				new GetColoringPageColor { pageCode = code, samplePosition = new FsmVector2 { Value = new Vector2(0.25f, 0.75f) }, color = sample },
				new ConsoleDebugLogPlayMaker { info = new FsmVar(redLeft), optionalPrefix = new FsmString { Value = code + ": red share left " } },
				new ConsoleDebugLogPlayMaker { info = new FsmVar(redRight), optionalPrefix = new FsmString { Value = code + ": red share right " } },
				new ConsoleDebugLogPlayMaker { info = new FsmVar(sample), optionalPrefix = new FsmString { Value = code + ": colour at top left " } });
			fsm.Fsm.AddGlobalTransition("begin", "Analyse");
			Button("CaptureTextureButton", info.uiPrefabGO.transform).AddComponent<SaveExtractedTexture>();
			return root;
		}

		static GetColourAnalysisResults Share(GameObject analyzer, int mask, string colour, FsmFloat into) => new GetColourAnalysisResults
		{
			colourAnalyzerGO = new FsmGameObject { Value = analyzer }, maskIndex = new FsmInt { Value = mask },
			colourName = new FsmString { Value = colour }, colourPixelPercentage = into,
		};

		static Texture2D HalfMask(bool left)
		{
			Texture2D mask = new Texture2D(2, 1, TextureFormat.RGBA32, false);
			Color32 on = new Color32(255, 255, 255, 255), off = new Color32(0, 0, 0, 0);
			mask.SetPixels32(new[] { left ? on : off, left ? off : on });
			mask.Apply();
			return mask;
		}
	}
}
