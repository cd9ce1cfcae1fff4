using UnityEngine;

public class Is64BitChecker : MonoBehaviour
{
	void Awake()
	{
		if (is64Bit())
		{
			Logger.Log(this, "Detected 64 bit environment");
		}
		else if (is32Bit())
		{
			Logger.Log(this, "Detected 32 bit environment");
		}
		else
		{
			Logger.Log(this, "Unable to detect environment");
		}
	}

	/// <summary>
	/// Pointer size is 8 bytes in a 64-bit process and 4 in a 32-bit one.
	/// </summary>
	public static bool is64Bit()
	{
		return System.IntPtr.Size == 8;
	}

	public static bool is32Bit()
	{
		return System.IntPtr.Size == 4;
	}
}
