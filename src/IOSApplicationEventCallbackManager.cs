/*
 * Holds one static callback for memory warnings and one for pre-exit. The two static handlers are
 * marked for calls from native code under ahead-of-time compilation, and each logs before
 * forwarding to whichever callback was last set.
 */
using AOT;

public class IOSApplicationEventCallbackManager
{
	public delegate void IOSApplicationCallback();
	static IOSApplicationCallback MemoryWarningCallback = null;
	static IOSApplicationCallback PreExitCallback = null;

	[MonoPInvokeCallback(typeof(IOSApplicationCallback))]
	static void ApplicationMemoryWarning()
	{
		Logger.Log("IOSApplicationEventCallbackManager", "Received Memory Warning");
		if (MemoryWarningCallback != null)
		{
			MemoryWarningCallback();
		}
	}
	[MonoPInvokeCallback(typeof(IOSApplicationCallback))]
	static void PreApplicationQuit()
	{
		Logger.Log("IOSApplicationEventCallbackManager", "Pre Application Quit Enter");
		// Both log lines run even when no callback is set, so they bracket the callback's run.
		if (PreExitCallback != null)
		{
			PreExitCallback();
		}
		Logger.Log("IOSApplicationEventCallbackManager", "Pre Application Quit Exit");
	}
	/// <summary>
	/// Replaces any earlier callback. Passing null stops forwarding, and only the log remains.
	/// </summary>
	public static void SetMemoryMonitor(IOSApplicationCallback memoryWarningCallback)
	{
		MemoryWarningCallback = memoryWarningCallback;
	}
	public static void SetPreExitMonitor(IOSApplicationCallback preExitCallback)
	{
		PreExitCallback = preExitCallback;
	}
}
