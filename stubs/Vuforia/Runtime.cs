// Stand-in for Vuforia's runtime: init and its error callbacks, the AR camera behaviour, the AR controller and the video background.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Vuforia.StandIn;

namespace Vuforia
{
	public static class VuforiaUnity
	{
		public enum InitError
		{
			INIT_EXTERNAL_DEVICE_NOT_DETECTED = -10, INIT_LICENSE_ERROR_PRODUCT_TYPE_MISMATCH = -9, INIT_LICENSE_ERROR_CANCELED_KEY = -8,
			INIT_LICENSE_ERROR_NO_NETWORK_TRANSIENT = -7, INIT_LICENSE_ERROR_NO_NETWORK_PERMANENT = -6, INIT_LICENSE_ERROR_INVALID_KEY = -5,
			INIT_LICENSE_ERROR_MISSING_KEY = -4, INIT_NO_CAMERA_ACCESS = -3, INIT_DEVICE_NOT_SUPPORTED = -2, INIT_ERROR = -1, INIT_SUCCESS = 100
		}
		public enum StorageType { STORAGE_ABSOLUTE = 2 }
	}

	public class VuforiaRuntime
	{
		public static VuforiaRuntime Instance { get; internal set; } = new VuforiaRuntime();
		readonly List<Action<VuforiaUnity.InitError>> errorCallbacks = new List<Action<VuforiaUnity.InitError>>();
		VuforiaUnity.InitError lastError = VuforiaUnity.InitError.INIT_SUCCESS;
		public bool HasInitialized { get; private set; }

		static VuforiaRuntime() { SceneManager.sceneLoaded += AttachVuforiaToMainCamera; }

		// A handler registered after a failed init hears that failure at once.
		public void RegisterVuforiaInitErrorCallback(Action<VuforiaUnity.InitError> callback)
		{
			errorCallbacks.Add(callback);
			if (lastError != VuforiaUnity.InitError.INIT_SUCCESS)
				callback(lastError);
		}

		public void UnregisterVuforiaInitErrorCallback(Action<VuforiaUnity.InitError> callback) { errorCallbacks.Remove(callback); }

		// Succeeds at once (a second call does nothing), then the camera and object tracker start as Vuforia starts them.
		public void InitVuforia()
		{
			if (HasInitialized)
				return;
			lastError = CameraFeed.InitError;
			if (lastError != VuforiaUnity.InitError.INIT_SUCCESS)
			{
				Debug.LogError("Vuforia: init failed with " + lastError);
				foreach (var callback in errorCallbacks.ToArray())
					callback(lastError);
				return;
			}
			HasInitialized = true;
			TrackerManager.Instance.objectTracker = new ObjectTracker();
			TrackerManager.Instance.objectTracker.Start();
			CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
			CameraDevice.Instance.Start();
		}

		internal void Deinit()
		{
			CameraDevice.Instance.Stop();
			CameraDevice.Instance.Deinit();
			TrackerManager.Instance.DeinitTracker<ObjectTracker>();
			HasInitialized = false;
		}

		// Vuforia's scene-loaded hook: the AR camera of the new scene is looked up afresh.
		static void AttachVuforiaToMainCamera(Scene scene, LoadSceneMode mode) { VuforiaBehaviour.instance = null; }
	}

	public class VuforiaManager
	{
		public static VuforiaManager Instance { get; } = new VuforiaManager();
		public void Deinit() { VuforiaRuntime.Instance.Deinit(); }
	}

	public class VuforiaBehaviour : MonoBehaviour
	{
		internal static VuforiaBehaviour instance;
		public static VuforiaBehaviour Instance
		{
			get
			{
				if (instance == null)
					instance = FindObjectOfType<VuforiaBehaviour>();
				return instance;
			}
		}
	}

	public interface IVideoBackgroundEventHandler
	{
		void OnVideoBackgroundConfigChanged();
	}

	public class VuforiaARController
	{
		public enum WorldCenterMode { FIRST_TARGET = 1, CAMERA = 2 }
		public static VuforiaARController Instance { get; internal set; } = new VuforiaARController();
		internal readonly List<IVideoBackgroundEventHandler> videoBgHandlers = new List<IVideoBackgroundEventHandler>();

		public WorldCenterMode WorldCenterModeSetting => WorldCenterMode.FIRST_TARGET;
		public VuforiaRenderer.VideoBackgroundReflection VideoBackGroundMirrored => VuforiaRenderer.Instance.GetVideoBackgroundConfig().reflection;
		public void RegisterVideoBgEventHandler(IVideoBackgroundEventHandler handler) { videoBgHandlers.Add(handler); }
	}

	public class VuforiaRenderer
	{
		public enum VideoBackgroundReflection { DEFAULT, ON, OFF }
		public struct Vec2I
		{
			public int x, y;
			public Vec2I(int x, int y) { this.x = x; this.y = y; }
		}
		public struct VideoTextureInfo
		{
			public Vec2I textureSize, imageSize;
		}
		public struct VideoBGCfgData
		{
			public Vec2I position, size;
			public bool enabled;
			public VideoBackgroundReflection reflection;
		}

		public static VuforiaRenderer Instance { get; internal set; } = new VuforiaRenderer();
		VideoBGCfgData config = new VideoBGCfgData { enabled = true };

		// The frame is stretched over the whole screen, so the viewport and the camera image coincide.
		public VideoBGCfgData GetVideoBackgroundConfig()
		{
			config.size = new Vec2I(Screen.width, Screen.height);
			return config;
		}

		public void SetVideoBackgroundConfig(VideoBGCfgData value)
		{
			config = value;
			ConfigChanged();
		}

		// The video texture holds exactly the frame, unpadded.
		public VideoTextureInfo GetVideoTextureInfo()
		{
			if (!IsVideoBackgroundInfoAvailable())
				return new VideoTextureInfo();
			var size = new Vec2I(CameraFeed.Frame.width, CameraFeed.Frame.height);
			return new VideoTextureInfo { textureSize = size, imageSize = size };
		}

		public bool IsVideoBackgroundInfoAvailable() => CameraDevice.Instance.IsActive();

		// As Vuforia does on a new background: the AR camera's projection is set afresh, then the handlers hear of it.
		internal void ConfigChanged()
		{
			Camera cam = CameraFeed.ARCamera();
			if (cam != null)
				cam.ResetProjectionMatrix();
			foreach (var handler in VuforiaARController.Instance.videoBgHandlers.ToArray())
				if (!(handler is UnityEngine.Object o) || o != null)
					CameraFeed.Safely(handler.OnVideoBackgroundConfigChanged);
			foreach (var plane in UnityEngine.Object.FindObjectsOfType<BackgroundPlaneAbstractBehaviour>())
				plane.OnVideoBackgroundConfigChanged();
		}
	}
}
