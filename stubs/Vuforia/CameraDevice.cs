// Stand-in for Vuforia's CameraDevice and camera Image: the phone camera's state, and its frames from the host's picture.
using System.Collections.Generic;
using Vuforia.StandIn;

namespace Vuforia
{
	public class Image
	{
		public enum PIXEL_FORMAT { UNKNOWN_FORMAT = 0, RGB888 = 2, GRAYSCALE = 4, RGBA8888 = 16 }

		internal Image(int width, int height, int stride, byte[] pixels, PIXEL_FORMAT format)
		{
			Width = width;
			Height = height;
			Stride = stride;
			Pixels = pixels;
			PixelFormat = format;
		}

		public int Width { get; }
		public int Height { get; }
		public int Stride { get; }
		public byte[] Pixels { get; }
		public PIXEL_FORMAT PixelFormat { get; }
	}

	public class CameraDevice
	{
		public enum CameraDirection { CAMERA_DEFAULT, CAMERA_BACK, CAMERA_FRONT }
		public enum FocusMode { FOCUS_MODE_TRIGGERAUTO = 1, FOCUS_MODE_CONTINUOUSAUTO = 2 }

		public static CameraDevice Instance { get; internal set; } = new CameraDevice();
		internal readonly HashSet<Image.PIXEL_FORMAT> formats = new HashSet<Image.PIXEL_FORMAT>();
		bool initialized, active;
		CameraDirection direction = CameraDirection.CAMERA_DEFAULT;

		public bool Init(CameraDirection cameraDirection)
		{
			if (initialized)
				return false;
			initialized = true;
			direction = cameraDirection == CameraDirection.CAMERA_DEFAULT ? CameraDirection.CAMERA_BACK : cameraDirection;
			return true;
		}

		public bool Deinit()
		{
			if (!initialized)
				return false;
			Stop();
			initialized = false;
			return true;
		}

		public bool Start()
		{
			if (!initialized)
				return false;
			if (!active)
			{
				active = true;
				VuforiaRenderer.Instance.ConfigChanged();
			}
			return true;
		}

		public bool Stop()
		{
			if (!initialized)
				return false;
			active = false;
			return true;
		}

		public bool IsActive() => active;
		public CameraDirection GetCameraDirection() => direction;

		// Only a started back camera on a phone with a torch can light it.
		public bool SetFlashTorchMode(bool on)
		{
			return active && direction == CameraDirection.CAMERA_BACK && CameraFeed.TorchSupported;
		}

		public bool SetFocusMode(FocusMode mode)
		{
			return initialized;
		}

		public bool SetFrameFormat(Image.PIXEL_FORMAT format, bool enabled)
		{
			if (format == Image.PIXEL_FORMAT.UNKNOWN_FORMAT)
				return false;
			if (enabled)
				formats.Add(format);
			else
				formats.Remove(format);
			return true;
		}

		// Null unless the camera runs and the format was registered with SetFrameFormat, as with Vuforia.
		public Image GetCameraImage(Image.PIXEL_FORMAT format) => active && formats.Contains(format) ? CameraFeed.ImageIn(format) : null;
	}
}
