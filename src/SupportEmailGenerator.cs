/*
 * Builds a support email whose attachment is a zip of the logger's folder. First a text summary of
 * app, device, purchase and pack state is written into that folder as info.txt. The log is then
 * closed, the folder is zipped into persistent data, and the log is reopened. Address, subject,
 * body and zip path then go to the email helper. GenerateInfoAttachmentString reads several
 * singleton managers, so they must exist before a send.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Generates support emails.
/// </summary>
public  static class SupportEmailGenerator
{
	/// <summary>
	/// Returns true if email is possible, false otherwise.
	/// </summary>
	/// <returns><c>true</c>, if we can send email, <c>false</c> otherwise.</returns>
	public static bool CheckIfEmailPossible()
	{
		// quiver has no email client setup, this is used in reporting a bug
        return true;
	}

	/// <summary>
	/// Passes an empty error code, so the info file omits its "Error Code" line.
	/// </summary>
	public static void SendSupportEmail()
	{
		SendSupportEmail(string.Empty);
	}
	
	/// <summary>
	/// Sends a support email with an ErrorCode.
	/// </summary>
	/// <param name="ErrorCode">Error code.</param>
	public static void SendSupportEmail(string ErrorCode)
	{
		// When email is reported as impossible, the method only logs and returns before any file
		// is created or the log is closed.
		if(!CheckIfEmailPossible())
		{
			Logger.LogError(nameof(SupportEmailGenerator), "Email not setup on this device.");
			return;
		}
		
		string subject = "Quiver Support Enquiry";
		string body = "Please describe the problem you are having with Quiver";
		string attachmentName = "LoggingData.zip";
		string attachmentMimeType = "application/zip";

		//Info file.
		string infoAttachmentString = GenerateInfoAttachmentString(ErrorCode);
		
		// The folder must exist before info.txt is written into it, or WriteAllText would fail.
		if (!Directory.Exists(Logger.Instance.LoggingPath))
		{
			Directory.CreateDirectory(Logger.Instance.LoggingPath);
		}
		
		string infoFilePath = Path.Combine(Logger.Instance.LoggingPath, "info.txt");
		FileUtils.ConfigureFileForNoBackup(infoFilePath); //Make a no backup file.
		// WriteAllText replaces any earlier info.txt, so each archive holds only the latest
		// snapshot.
		File.WriteAllText(infoFilePath, infoAttachmentString);
		
		//Zip log folder + info file.
		Logger.Instance.CloseLog();

		// The archive name is fixed and ZipDirectory uses File.Create, so each send overwrites the
		// previous zip.
		string zipFilePath = Path.Combine(Application.persistentDataPath, attachmentName);
		// The output path comes first and the folder to compress second. Entry names are relative
		// to the logging folder, so info.txt sits at the archive root.
		ZipUtils.ZipDirectory(zipFilePath, Logger.Instance.LoggingPath);

		//Clear the files.
		Logger.Instance.ReopenLog();

		//Make the call.
		QuiverHelperFunctions.SendEmail(AppSettings.Instance.supportEmailAddress, subject, body, zipFilePath);
	}

	/// <summary>
	/// Generates the info file attachment string. Useful for analytics.
	/// </summary>
	/// <returns>The info attachment string.</returns>
	static string GenerateInfoAttachmentString(string ErrorCode)
	{
		//App (Version: List all the info we want).
		StringBuilder infoAttachmentStringBuilder = new StringBuilder();

		infoAttachmentStringBuilder.Append("Quiver Support Information File" + Environment.NewLine);
		infoAttachmentStringBuilder.Append(Environment.NewLine);

		// Both null and empty codes skip this line.
		if (!string.IsNullOrEmpty(ErrorCode))
		{
			infoAttachmentStringBuilder.Append("Error Code: " + ErrorCode);
			infoAttachmentStringBuilder.Append(Environment.NewLine);
		}

		infoAttachmentStringBuilder.Append("App Language: " + LocalizationManager.Instance.CurrentLanguageInfo.languageName + Environment.NewLine);
		infoAttachmentStringBuilder.Append("System Language: " + Application.systemLanguage + Environment.NewLine);
		infoAttachmentStringBuilder.Append("Application Version: " + AppSettings.Instance.ApplicationVersion + Environment.NewLine);
		infoAttachmentStringBuilder.Append("Unity Version: " + Application.unityVersion + Environment.NewLine);
		infoAttachmentStringBuilder.Append(Environment.NewLine);

		//System (System: highspec, Graphics: directX11)
		infoAttachmentStringBuilder.Append("System Information" + Environment.NewLine);
		infoAttachmentStringBuilder.Append("Device Model: " + SystemInfo.deviceModel + Environment.NewLine);
		infoAttachmentStringBuilder.Append("Operating System: " + SystemInfo.operatingSystem + Environment.NewLine);
		infoAttachmentStringBuilder.Append("Processor Type: " + SystemInfo.processorType + Environment.NewLine);
		// Unity reports this size in megabytes, hence the "MB" suffix.
		infoAttachmentStringBuilder.Append("System Memory: " + SystemInfo.systemMemorySize + "MB" + Environment.NewLine);
		infoAttachmentStringBuilder.Append("Screen Size: " + Screen.width + "x" + Screen.height + Environment.NewLine);
		infoAttachmentStringBuilder.Append("Graphics Device Name: " + SystemInfo.graphicsDeviceName + Environment.NewLine);
		infoAttachmentStringBuilder.Append("Graphics Device Memory: " + SystemInfo.graphicsMemorySize + "MB" + Environment.NewLine);
		infoAttachmentStringBuilder.Append("Graphics Device Shader Level: " + SystemInfo.graphicsShaderLevel.ToString() + Environment.NewLine);
		
		// The directory size is cast to int before FileUtils formats it.
		infoAttachmentStringBuilder.Append("DLC Directory Size: " + FileUtils.FilesizeString((int)FileUtils.GetDirectorySize(PagePackManager.Instance.dlcDirectory)) + Environment.NewLine);
		
		infoAttachmentStringBuilder.Append(Environment.NewLine);

		//IAP Information.
		infoAttachmentStringBuilder.Append("In-App Purchase Information" + Environment.NewLine);
		// Writes one line per product, such as "id: True", in the dictionary's enumeration order.
		foreach(ColARInAppPurchase.Product p in IAPManager.Instance.InAppPurchase.products.Values)
		{
			infoAttachmentStringBuilder.Append(p.productIdentifier + ": " + p.purchased + Environment.NewLine);
		}
		infoAttachmentStringBuilder.Append(Environment.NewLine);

		//Packs Information.
		infoAttachmentStringBuilder.Append("Pack Information" + Environment.NewLine);

		for (int i = 0; i < PagePackManager.Instance.pagePacks.Count; i++)
		{
			PagePack pack = PagePackManager.Instance.pagePacks[i];

			// Each pack line reads "code: revision : status".
			infoAttachmentStringBuilder.Append(pack.code + ": " + pack.revision + " : " + pack.status + Environment.NewLine);

			for (int j = 0; j < pack.resources.Count; j++)
			{
				Resource r = pack.resources[j];

				// Only resources that are not Valid are listed, tab-indented under their pack, so
				// a healthy pack contributes just its header line.
				if(r.status != Resource.Status.Valid)
				{
					infoAttachmentStringBuilder.Append("\t" + r.DebugDescription + " : " + r.status + Environment.NewLine);
				}
			}
		}

		return infoAttachmentStringBuilder.ToString();
	}
}
