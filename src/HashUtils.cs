/*
 * Computes a file's SHA-1 digest as uppercase hex and compares it with an expected hash, ignoring
 * case, then logs both values.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class HashUtils
{
    public static string GenerateSHA1HashForFile(string path)
    {
        StringBuilder formatted = null;

        // FileShare.Read lets other readers keep the file open during hashing; a missing file
        // throws here.
        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            using (BufferedStream bufStream = new BufferedStream(stream))
            {
                using (SHA1Managed sha1 = new SHA1Managed())
                {
                    byte[] hash = sha1.ComputeHash(bufStream);
                    StringBuilder unFormattedeHash = new StringBuilder(2 * hash.Length);
                    foreach (byte b in hash)
                    {
                        // Each byte becomes two uppercase hex digits, so the 20-byte digest gives
                        // 40 characters.
                        unFormattedeHash.AppendFormat("{0:X2}", b);
                    }
                    formatted = unFormattedeHash;
                }
            }
            stream.Close();
        }

        if (formatted != null)
        {
            return formatted.ToString();
        }
        return string.Empty;

    }

    public static bool CompareHashes( string h1, string h2)
    {
        return h1.ToLower() == h2.ToLower();
    }

    /// <summary>
    /// Returns false without logging when the file does not exist. Otherwise it returns the match
    /// result and logs the file name and both hashes.
    /// </summary>
    public static bool VerifyFile(string path, string expectedHash)
    {
        bool verified = false;
        if( File.Exists(path))
        {
            string hashOfFile = GenerateSHA1HashForFile(path);
            verified = HashUtils.CompareHashes(expectedHash, hashOfFile);
            Logger.Log("HashUtils", "Hashes for " + Path.GetFileName(path) + " Actual: " + hashOfFile + " Expected: " + expectedHash + " Match: " + verified);
        }

        return verified;
    }
}
