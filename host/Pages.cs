// Builds the page prefabs the packs' asset bundles hold, as the AssetBundle stand-in is asked for them: for a page code,
// <code> (the scene that pops up on the page), <code>_vr (its VR scene) and <code>_vrUI (the VR scene's interface).
// For the helpers who add page scenes (call these from your own Register method, reached from Scenes.Register):
//   Pages.Register(code, scene, vrScene = null, vrUI = null)
//     scene() builds the prefab's root, which carries the page's PageInfo (ColARPageInfo for a page, ColARMultiPageInfo
//     for a box); pageCode and pagePackCode left empty are filled from the catalog. Without vrScene the VR scene is a
//     plain model in front of the VR camera; without vrUI the VR interface is a label with the page's name. A later
//     Register of a code replaces the earlier one.
//   Pages.PlainModel(code)  a plain page scene: root <code> with ColARPageInfo (music track and popup sound set), its
//     child "Model" (page-sized quad, collider) whose material is materialsToTexture[0], an FSM that logs "<code>: reset",
//     "<code>: begin" and "<code>: orientation changed" (on OnDeviceOrientationChange) as those events reach it, and a
//     page UI (uiPrefabGO) with the page's name in label "PageTitle". Returns the root for the caller to add to or change.
//   Pages.Box(code, size)  a box page scene: ColARMultiPageInfo with the box's size in the trackable's space (x width,
//     y height, z depth) and a model and material per side. The code's sides lie thus: Front +y, Back -y, Top +z,
//     Bottom -z, Left -x, Right +x, so the tracked box's parts Top, Bottom, Back, Front, Left, Right are its Front, Back,
//     Top, Bottom, Left, Right.
//   Pages.Fsm(go, name), Pages.Log(text)  an FSM on go, and the logging action the FSMs here use.
//   Pages.FsmButton(name, parent, actions...)  a page-UI button whose FSM runs the actions each time it is pressed.
// Every prefab is built inside Engine.BuildAsset, so it stays out of the scene until the code instantiates it. The sample
// pages are in PagesSamples.cs.
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	public static partial class Pages
	{
		public static void Register(string code, Func<GameObject> scene, Func<GameObject> vrScene = null, Func<GameObject> vrUI = null)
		{
			Engine.BundleAssets[code] = () => Engine.BuildAsset(() => Fill(code, scene()));
			Engine.BundleAssets[code + "_vr"] = () => Engine.BuildAsset(vrScene ?? (() => VRScene(code)));
			Engine.BundleAssets[code + "_vrUI"] = () => Engine.BuildAsset(vrUI ?? (() => VRUI(code)));
		}

		static GameObject Fill(string code, GameObject root)
		{
			PageInfo info = root.GetComponent<PageInfo>();
			if (info == null) return root;
			if (string.IsNullOrEmpty(info.pageCode)) info.pageCode = code;
			if (string.IsNullOrEmpty(info.pagePackCode)) info.pagePackCode = PagePackManager.Instance?.GetPagePackForPage(code)?.code ?? "";
			return root;
		}

		// The tracked size of the page (width, height), from its pack's tracking data.
		static Vector2 Size(string code)
		{
			Page page = PagePackManager.Instance?.GetPagePackForPage(code)?.GetPage(code);
			return page != null && page.targetWidth > 1f ? new Vector2(page.targetWidth, page.targetHeight) : new Vector2(210f, 297f);
		}

		public static GameObject PlainModel(string code)
		{
			GameObject root = new GameObject(code);
			ColARPageInfo info = root.AddComponent<ColARPageInfo>();
			info.musicTrack = AudioClip.Create(code + "Music", 44100 * 30, 1, 44100, false);
			info.popupSound = AudioClip.Create(code + "Popup", 22050, 1, 44100, false);
			// A millimetre above the page, or a hundredth of its width on a page measured in larger units.
			float lift = Mathf.Min(1f, Size(code).x / 100f);
			info.materialsToTexture = new[] { Model("Model", root.transform, Size(code), lift, null, lift) };
			PlayMakerFSM fsm = Fsm(root, code);
			fsm.Fsm.AddState("Idle");
			fsm.Fsm.AddState("Reset", Log(code + ": reset"));
			fsm.Fsm.AddState("Playing", Log(code + ": begin"));
			fsm.Fsm.AddState("Turned", Log(code + ": orientation changed"));
			fsm.Fsm.AddGlobalTransition("reset", "Reset").AddGlobalTransition("begin", "Playing").AddGlobalTransition("OnDeviceOrientationChange", "Turned");
			info.uiPrefabGO = Engine.BuildAsset(() => Obj(code + "UI", null, typeof(UIWidget)));
			Label("PageTitle", info.uiPrefabGO.transform, null, PageName(code)).transform.localPosition = new Vector3(0f, 420f, 0f);
			return root;
		}

		// A quad of the page's size lying just above it, its texture spread over the page, over a collider that thick; returns
		// its material.
		static Material Model(string name, Transform parent, Vector2 size, float lift, Vector3? normal = null, float thickness = 1f)
		{
			GameObject model = Obj(name, parent);
			model.transform.localRotation = Quaternion.FromToRotation(Vector3.up, normal ?? Vector3.up);
			Mesh mesh = new Mesh { name = name };
			float w = size.x / 2, h = size.y / 2;
			mesh.vertices = new[] { new Vector3(-w, lift, -h), new Vector3(w, lift, -h), new Vector3(w, lift, h), new Vector3(-w, lift, h) };
			mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
			mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
			mesh.RecalculateNormals();
			model.AddComponent<MeshFilter>().sharedMesh = mesh;
			Material material = new Material(Shader.Find("Unlit/Texture")) { name = name + "Material" };
			model.AddComponent<MeshRenderer>().sharedMaterial = material;
			model.AddComponent<BoxCollider>().size = new Vector3(size.x, thickness, size.y);
			return material;
		}

		public static PlayMakerFSM Fsm(GameObject go, string name)
		{
			PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
			fsm.Fsm.Name = name;
			return fsm;
		}

		public static FsmStateAction Log(string text) =>
			new ConsoleDebugLogPlayMaker { info = new FsmVar(new FsmString { Value = text }), LogLevel = LogLevel.Info };

		public static GameObject FsmButton(string name, Transform parent, params FsmStateAction[] actions)
		{
			GameObject button = Button(name, parent);
			PlayMakerFSM fsm = Fsm(button, name);
			fsm.Fsm.AddState("Idle");
			fsm.Fsm.AddState("Pressed", actions);
			fsm.Fsm.AddGlobalTransition("OnPress", "Pressed");
			button.AddComponent<NGUIEventsToFSM>().fsm = fsm;
			return button;
		}

		// The box as the Vuforia stand-in tracks it: x its width, y its height, z its depth; each side takes its own capture.
		public static GameObject Box(string code, Vector3 s)
		{
			GameObject root = new GameObject(code);
			ColARMultiPageInfo info = root.AddComponent<ColARMultiPageInfo>();
			info.TargetSize = s;
			info.TopSide = Side(root, "Top", new Vector2(s.x, s.y), s.z / 2, Vector3.forward);
			info.BottomSide = Side(root, "Bottom", new Vector2(s.x, s.y), s.z / 2, -Vector3.forward);
			info.LeftSide = Side(root, "Left", new Vector2(s.z, s.y), s.x / 2, -Vector3.right);
			info.RightSide = Side(root, "Right", new Vector2(s.z, s.y), s.x / 2, Vector3.right);
			info.FrontSide = Side(root, "Front", new Vector2(s.x, s.z), s.y / 2, Vector3.up);
			info.BackSide = Side(root, "Back", new Vector2(s.x, s.z), s.y / 2, Vector3.down);
			return root;
		}

		static QuiverMultiPageTarget Side(GameObject root, string side, Vector2 size, float half, Vector3 normal) =>
			new QuiverMultiPageTarget { materialsToTexture = new List<Material> { Model(side, root.transform, size, half + 1f, normal) } };

		// The VR scene: the page's plain model stood up in front of the VR camera (five times its longer side away), which looks
		// along +z from the holder.
		static GameObject VRScene(string code)
		{
			GameObject root = new GameObject(code + "_vr");
			GameObject model = Obj("VRModel", root.transform);
			model.transform.localPosition = new Vector3(0f, 0f, 5f * Mathf.Max(Size(code).x, Size(code).y));
			model.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
			Model("Model", model.transform, Size(code), 0f);
			return root;
		}

		static GameObject VRUI(string code)
		{
			GameObject root = new GameObject(code + "_vrUI");
			root.AddComponent<UIWidget>();
			Label("VRPageName", root.transform, null, PageName(code));
			return root;
		}

		static string PageName(string code) => PagePackManager.Instance?.GetPagePackForPage(code)?.GetPage(code)?.name ?? code;
	}
}
