/*
 * Copies a zip bundled in the Android package into a DLC folder under persistent data, but only
 * when the bundled version text differs from the one last recorded in PlayerPrefs.
 * UnpackBundledContents starts the work: it reads the version file, checks that the zip exists,
 * and then either finishes at once or starts an unzip coroutine. That coroutine reports back
 * through UnzipProgress and UnzipComplete. Callers poll Finished and Progress until Finished turns
 * true.
 */
using UnityEngine;
using System.IO;
using System.Globalization;

public class BundledContentUnpacker : MonoBehaviour
{
    /// <summary>
    /// Set true on every path out of UnpackBundledContents, either at once or when the unzip
    /// completes or the zip cannot be read.
    /// </summary>
    public bool Finished { get; private set; }

    public float Progress { get; private set; }

    /// <summary>
    /// Filled by PrepareTargetDirectory, which UnzipBundledContents runs before it starts the
    /// unzip.
    /// </summary>
    string targetDir;

    string bundledContentsVersion = string.Empty;

    private void PrepareTargetDirectory()
    {
        targetDir = Path.Combine(Application.persistentDataPath, "DLC");

        Directory.CreateDirectory(targetDir);
    }

    private string GetBundledContentsVersion()
    {
        string[] result = null;

        // The jar:file URL with "!/assets/" reads a file from inside the Android package.
        var bundleInfoPath = "jar:file://" + Application.dataPath + "!/assets/" + "colARMixBundleInfo.txt";
        Logger.Log(this, "Getting bundle info from: " + bundleInfoPath);
        // Spins until the request completes, so this call blocks the calling frame.
        var www = new WWW(bundleInfoPath);
        while (!www.isDone) ;

        if (www.error != null)
        {
            Logger.LogError(this, "Error getting colARMixBundleInfo.txt from JAR");
        }
        else
        {
            Logger.Log(this, "Read colARMixBundleInfo: " + www.text);
            return www.text;
        }

        // On a read error this returns an empty string, and UnpackBundledContents treats that as
        // no bundled content.
        return result == null ? string.Empty : result[0];
    }

    private bool BundledContentsAvailable()
    {
        var targetPath = "jar:file://" + Application.dataPath + "!/assets/" + "bundled_android.zip";

        var bundledAvailable = false;
        using (WWW www = new WWW(targetPath))
        {
            while (!www.isDone) ;
            // The zip counts as available whenever it can be read without an error; its bytes are
            // not used here.
            bundledAvailable = www.error == null;
        }

        return bundledAvailable;
    }

    private void UnzipBundledContents()
    {
        PrepareTargetDirectory();

        var targetPath = "jar:file://" + Application.dataPath + "!/assets/" + "bundled_android.zip";

        Logger.Log(this, "Getting bundle zip from: " + targetPath);
        WWW www = new WWW(targetPath);
        while (!www.isDone) ;

        if (www.error != null)
        {
            Logger.LogError(this, "Error getting bundle zip from JAR");
            Finished = true;
        }
        else
        {
            // Unzipping runs as a coroutine on this component, so Finished stays false until
            // UnzipComplete runs.
            StartCoroutine(ZipUtils.UnzipByteArrayAsync(www.bytes, targetDir, UnzipProgress, UnzipComplete));
            Logger.Log(this, "Unzipped bundled bytes: " + www.bytes.Length);
        }
    }

    public void UnpackBundledContents()
    {
        Logger.Log(this, "Unpacking bundled contents");

        // Finished is reset here, so a repeated call restarts the polling state for callers.
        bundledContentsVersion = GetBundledContentsVersion();
        Finished = false;

        // If no bundled contents, just skip this step
        if (bundledContentsVersion != string.Empty && BundledContentsAvailable())
        {
            var lastUnpackedVersion = string.Empty;

            lastUnpackedVersion = PlayerPrefs.GetString("UnpackedBundledContentsVersion", string.Empty);

            string lastUnpackedVersionForLogging = lastUnpackedVersion == string.Empty ? "not set" : lastUnpackedVersion;
            Logger.Log(this, "Bundled contents version: " + bundledContentsVersion + ", Last unpacked version: " + lastUnpackedVersionForLogging);

            if (bundledContentsVersion != lastUnpackedVersion)
            {
                // Only evaluates when upgrading to 3.2.
                var d = 0f; float.TryParse(lastUnpackedVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                // When parsing fails, TryParse leaves d at 0. For example, an unset version ""
                // gives 0 and "3.1" gives 3.1; both are below 3.2, so the DLC folder is wiped and
                // recreated before the new content is unzipped.
                if (d < 3.2)
                {
                    Logger.Log(this, "Clearing DLC directory to ensure binary compatibility with 3.20");
                    var DLCFolder = Path.Combine(Application.persistentDataPath, "DLC");
                    if (Directory.Exists(DLCFolder)) Directory.Delete(DLCFolder, true);
                    Directory.CreateDirectory(DLCFolder);
                }

                Logger.Log(this, "Bundled content different version to what was unpacked last. Unpacking new content.");
                UnzipBundledContents();
            }
            else
            {
                Finished = true;
                Logger.Log(this, "Bundled contents unpacking finished");
            }
        }
        else
        {
            Finished = true;
            Logger.Log(this, "Bundled contents unpacking finished");
        }
    }

    void UnzipProgress(float progress)
    {
        Progress = progress;
    }

    void UnzipComplete()
    {
        PlayerPrefs.SetInt("IsFirstRun", 1);

        // The version is recorded only after a complete unzip, so a failed or interrupted unzip is
        // retried on the next launch.
        PlayerPrefs.SetString("UnpackedBundledContentsVersion", bundledContentsVersion);
        PlayerPrefs.Save();

        Finished = true;

        Logger.Log(this, "Bundled contents unpacking finished");
    }
}
