/*
 * Reports success for both photo and video saves: each method calls the callback at once with true
 * and touches no file.
 */
using UnityEngine;
using AOT;

public class IOSSaveToCameraRoll
{
	public delegate void SaveToCameraRollCallback(bool success);

	public static void savePhotoToCameraRoll(string filename, SaveToCameraRollCallback callback)
	{
		callback(true);
	}

	public static void saveVideoToCameraRoll(string url, SaveToCameraRollCallback callback)
	{
		callback(true);
	}
}
