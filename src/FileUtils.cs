/*
 * Measures the total size of a directory tree on disk and formats byte counts with binary units
 * from B to TB.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class FileUtils
{

    private static List<string> units = new List<string> { "B", "KB", "MB", "GB", "TB"};
    private const int DefaultPrecision = 2;

    public static long GetDirectorySize(string path)
    {
        return GetDirectorySize( new DirectoryInfo(path));
    }

    /// <summary>
    /// Sums file lengths recursively through every subdirectory; a directory that does not exist
    /// counts as 0.
    /// </summary>
    public static long GetDirectorySize(DirectoryInfo d) 
    {
        long size = 0;

        // Return 0 if the directory doesn't exist.
        if (d.Exists)
        {

            // Add file sizes.
            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis)
            {
                size += fi.Length;
            }

            // Add subdirectory sizes.
            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                size += GetDirectorySize(di);
            }
        }

        return (size);
    }


    public static string FilesizeString(int numBytes)
    {
        return FilesizeString(numBytes, DefaultPrecision);
    }

    public static string FilesizeString(int numBytes, int precision)
    {
        // The exponent is floor(log base 1024 of numBytes), capped at the last unit. For example,
        // 1536 gives exponent 1, and 1536 / 1024 = 1.5 prints as "1.50 KB" at the default
        // precision. Zero or negative input gets exponent 0 and prints whole bytes, such as "0 B".
        float exponent = Mathf.Floor( ((numBytes > 0) ? Mathf.Log(numBytes) : 0f) / Mathf.Log(1024));
        exponent = Mathf.Min(exponent, units.Count - 1);
        float unityReadable = numBytes / Mathf.Pow(1024, exponent);
        return unityReadable.ToString( (exponent == 0.0f) ? "F0" : "F" + precision.ToString()) + " " + units[(int)(exponent)];
    }


    public static void ConfigureFileForNoBackup( string path )
    {

    }

    public static void DebugFileHandles()
    {

    }
}
