/*
 * Wraps static calls into two Android Java helper classes for gallery updates, PDFs, email,
 * storage paths, runtime permissions and PNG saving. Both Java objects are created on first use
 * and cached in static fields. For a permission request with a callback, the Java side gets a
 * GameObject's name and a method name to answer to later with a string. Async PNG saves take a
 * proxy, and Java reports the result by calling its success or failure method with a filename or
 * an error text.
 */
using UnityEngine;

public class QuiverHelperFunctions
{
	/// <summary>
	/// Java calls success or failure on this proxy by method name, and each one forwards its string
	/// to the matching delegate given to the constructor.
	/// </summary>
	public class SaveAsPNGAsyncCallback : AndroidJavaProxy
	{
		public delegate void callback (string data);
		callback successCB;
		callback failureCB;
		/// <summary>
		/// Neither delegate is checked for null, so both must be supplied before Java reports back.
		/// </summary>
		public SaveAsPNGAsyncCallback(callback successcallback, callback failurecallback) : base ("com.quiver.SaveAsPNGAsyncCallback")
		{ 
			successCB = successcallback;
			failureCB = failurecallback;
		}

		private void success(string filename)
		{
			successCB (filename);
		}

		private void failure(string errormessage)
		{
			failureCB (errormessage);
		}
	}

	private static AndroidJavaObject helperFunction = null;
	/// <summary>
	/// Created on first access and then reused for every later call.
	/// </summary>
	private static AndroidJavaObject HelperFunctions
	{
		get 
		{
			if (helperFunction == null)
			{
				helperFunction = new AndroidJavaObject("com/quiver/AndroidHelperFunctions");
			}
			return helperFunction;
		}
	}

	private static AndroidJavaObject requestPermission;
	
	/// <summary>
	/// Created lazily in the same way as HelperFunctions, but wraps a separate Java class that
	/// handles permissions.
	/// </summary>
	private static AndroidJavaObject RequestPermission
	{
		get 
		{
			if (requestPermission == null)
			{
				requestPermission = new AndroidJavaObject("com/quiver/RequestPermission");
			}
			return requestPermission;
		}
	}

	public static void AddMediaToGallery(string filename)
	{
		HelperFunctions.CallStatic("AddToGallery", filename);
	}

	public static void OpenGallery()
	{
		HelperFunctions.CallStatic("OpenGallery");
	}

	public static void OpenPDF(string filename)
	{
		// A false result from Java means the PDF could not be opened, and a localized toast is
		// shown instead.
		if (!HelperFunctions.CallStatic<bool>("OpenPDF", filename))
		{
			Toast.Instance.AddMessage(Localization.Get("Error.CannotOpenPDF"));
		}
	}

    public static bool SendEmail(string sendToEmailAddress, string title, string body)
    {
        return HelperFunctions.CallStatic<bool>("SendEmail", sendToEmailAddress, title, body);
    }

    /// <summary>
    /// Uses the same Java method name as the overload above and adds the attachment path as a
    /// fourth argument.
    /// </summary>
    public static bool SendEmail(string sendToEmailAddress, string title, string body, string attachmentFile)
    {
        return HelperFunctions.CallStatic<bool>("SendEmail", sendToEmailAddress, title, body, attachmentFile);
    }

    /// <summary>
    /// The outcome is not reported here; use the WithCallback form or poll CheckCameraPermission.
    /// </summary>
    public static void RequestCameraPermission()
    {
		RequestPermission.CallStatic("RequestCameraPermission");
    }

	public static void RequestCameraPermissionWithCallback(GameObject gameObject, string methodName)
	{
		// Only the object's name and the method name go to Java. ScreenCaptureManager's handler
		// for these replies parses the reply with bool.Parse.
		RequestPermission.CallStatic("RequestCameraPermissionWithCallback", gameObject.name, methodName);
	}

	public static bool CheckCameraPermission()
	{
		return RequestPermission.CallStatic<bool>("CheckCameraPermission");
	}

   	public static void RequestExternalStoragePermission()
    {
       RequestPermission.CallStatic("RequestExternalStoragePermission");
    }

	public static void RequestExternalStoragePermissionWithCallback(GameObject gameObject, string methodName)
	{
		RequestPermission.CallStatic("RequestExternalStoragePermissionWithCallback", gameObject.name, methodName);
	}


    public static bool CheckWriteExternalStoragePermission()
    {
        return RequestPermission.CallStatic<bool>("CheckWriteExternalStoragePermission");
    }

	public static void RequestMicrophonePermission()
	{
		RequestPermission.CallStatic("RequestMicrophonePermission");
	}

	public static void RequestMicrophonePermissionWithCallback(GameObject gameObject, string methodName)
	{
		RequestPermission.CallStatic("RequestMicrophonePermissionWithCallback", gameObject.name, methodName);
	}

	public static bool CheckMicrophonePermission()
	{
		return RequestPermission.CallStatic<bool>("CheckMicrophonePermission");
	}

	public static string GetPicturesPath()
    {
		return HelperFunctions.CallStatic<string>("GetPicturesPath");
    }

	/// <summary>
	/// ScreenCaptureManager combines this path with the product name to get its screenshot folder.
	/// </summary>
	public static string GetDCIMPath()
	{
		return HelperFunctions.CallStatic<string>("GetDCIMPath");
	}
	
	/// <summary>
	/// GetPixels32 returns rows from the bottom up, so rows are reversed while each Color32 is
	/// packed into one ARGB int with alpha in the top byte.
	/// </summary>
	public static void SaveTextureArrayAsPNG(Texture2D tex, string filename)
	{
		// this isn't the default colour output integer format.  we need to reverse the texture Y and correct the ahpla first
		Color32[] pixels = tex.GetPixels32();
		int[] pixelInts = new int[pixels.Length];
		
		int c = 0;
		for (int y = 0; y < tex.height; y++)
		{
			// For a 4x3 texture, output row 0 starts at source index (3-1-0)*4 = 8, the top row,
			// and output row 2 starts at index 0.
			int cy = (tex.height-1 - y) * tex.width;
			for (int x = 0; x < tex.width; x++)
			{
				// Example: a=255, r=16, g=32, b=64 gives 0xFF102040. Any alpha of 128 or more sets
				// the sign bit, so the int is negative, the same packing Android color ints use.
				pixelInts[c] = (pixels[cy].a << 24) + (pixels[cy].r << 16) + (pixels[cy].g << 8) + pixels[cy].b;
				c++;
				cy++;
			}
		}
		
		// The bool from Java is not passed back to the caller.
		HelperFunctions.CallStatic<bool>("SaveAsPNG", pixelInts, tex.width, tex.height, filename);
	}
	
	public static void SaveTextureIDAsPNG(Texture2D tex, string filename, bool flipY)
	{
		// Passes the native texture handle instead of pixels, so no pixel copy is made here, and
		// Java applies flipY.
		HelperFunctions.CallStatic<bool>("SaveTextureIDAsPNG", tex.GetNativeTextureID(), tex.width, tex.height, filename, flipY);
	}

	public static void SaveTextureIDAsPNGAsync(Texture2D tex, string filename, bool flipY, SaveAsPNGAsyncCallback callback)
	{
		// Returns at once. ScreenCaptureManager's SavePNGAsync turns the proxy's success or
		// failure into flags and waits on them.
		HelperFunctions.CallStatic("SaveAsTextureIDPNGAsync", tex.GetNativeTextureID(), tex.width, tex.height, filename, flipY, callback);
	}

	/// <summary>
	/// Uses the same row reversal and ARGB packing as SaveTextureArrayAsPNG, with the result
	/// delivered later through callback.
	/// </summary>
	public static void SaveTextureArrayAsPNGAsync(Texture2D tex, string filename, SaveAsPNGAsyncCallback callback)
	{
		// this isn't the default colour output integer format.  we need to reverse the texture Y and correct the ahpla first
		Color32[] pixels = tex.GetPixels32();
		int[] pixelInts = new int[pixels.Length];
		
		int c = 0;
		for (int y = 0; y < tex.height; y++)
		{
			int cy = (tex.height-1 - y) * tex.width;
			for (int x = 0; x < tex.width; x++)
			{
				pixelInts[c] = (pixels[cy].a << 24) + (pixels[cy].r << 16) + (pixels[cy].g << 8) + pixels[cy].b;
				c++;
				cy++;
			}
		}
		
		HelperFunctions.CallStatic("SaveAsPNGAsync", pixelInts, tex.width, tex.height, filename, callback);
	}
}
