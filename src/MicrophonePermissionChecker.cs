using UnityEngine;

public class MicrophonePermissionChecker : MonoBehaviour
{
	public enum MicrophonePermission
	{
		Unknown = -1,
		Denied = 0,
		Granted = 1
	}

	public static MicrophonePermission permission = MicrophonePermission.Unknown;

	/// <summary>
	/// Requests microphone permission.
	/// The result is sent back through the MicrophonePermissionCallback message.
	/// </summary>
	public static void RequestMicrophonePermission()
	{
		// Stays Unknown until the MicrophonePermissionCallback message reaches the
		// ScreenCaptureManager object. That method name must exist on the receiver.
		permission = MicrophonePermission.Unknown;
		QuiverHelperFunctions.RequestMicrophonePermissionWithCallback(ScreenCaptureManager.Instance.gameObject, "MicrophonePermissionCallback");
	}

	/// <summary>
	/// Gets the current microphone permissions
	/// </summary>
	public static MicrophonePermission CheckMicrophonePermission()
	{
		// Also refreshes the static cache as a side effect.
		permission = ((QuiverHelperFunctions.CheckMicrophonePermission() == true) ? MicrophonePermission.Granted : MicrophonePermission.Denied);
		return permission;
	}
}
