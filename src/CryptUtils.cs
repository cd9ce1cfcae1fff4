/*
 * Encrypts strings with a Rijndael key and IV derived from a password, stores the result as two
 * fixed header bytes plus ciphertext in Base64, and reverses that format on load. SaltedEncrypt
 * and SaltedDecrypt must derive the key material the same way. The file helpers pass the class's
 * own password field and read or write whole files as text. CalculateMD5Hash stands apart and
 * returns an uppercase hex digest.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

public static class CryptUtils
{
    /// <summary>
    /// SaveEncryptedString, LoadEncryptedString and EncryptFile use this field. The Salted methods
    /// have a parameter with the same name that hides it, so they use only what the caller passes.
    /// </summary>
    private static readonly string password = "PASSWORD_PLACEHOLDER";

    /// <summary>
    /// Returns an empty string when value is null or when anything throws, since failures are only
    /// logged.
    /// </summary>
    public static string SaltedEncrypt(string value, string password)
    {
        string ret = string.Empty;
        try
        {
            if (value != null)
            {
                byte[] hash;
                using (MD5 md5 = MD5.Create())
                {
                    // The MD5 digest of the password serves as the salt, so a given password
                    // always yields the same salt, IV and key when encrypting and decrypting.
                    hash = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
                }
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, hash);
                using (Rijndael algorithm = Rijndael.Create())
                {
                    // Successive GetBytes calls continue one derived stream, so drawing the IV
                    // before the key is part of the format, and SaltedDecrypt keeps the same order
                    // and sizes.
                    algorithm.IV = pdb.GetBytes(16);
                    algorithm.Key = pdb.GetBytes(32);

                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // SaltedDecrypt rejects data whose first two bytes differ from these.
                        memoryStream.WriteByte(97);
                        memoryStream.WriteByte(1);
                        // Disposing the writer also disposes the CryptoStream, which writes the
                        // final padded block. The buffer is complete only after that, so ToArray
                        // comes after this block; MemoryStream.ToArray still works once the stream
                        // is closed.
                        using (StreamWriter streamWriter = new StreamWriter(new CryptoStream(memoryStream, algorithm.CreateEncryptor(), CryptoStreamMode.Write), Encoding.UTF8))
                        {
                            streamWriter.Write(value);
                        }
                        ret = Convert.ToBase64String(memoryStream.ToArray());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError("CryptUtils", "Salted Encrypt Failed: " + ex.ToString() );
        }
        return ret;
    }

    /// <summary>
    /// Returns null for null or empty input, and after logging any failure such as invalid Base64,
    /// a header mismatch or a decryption error.
    /// </summary>
    public static string SaltedDecrypt(string base64Data, string password)
    {
        if(string.IsNullOrEmpty(base64Data))
        {
            return null;
        }
        
        string ret;
        try
        {
            byte[] hash;
            using (MD5 md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, hash);
            using (Rijndael algorithm = Rijndael.Create())
            {
                algorithm.IV = pdb.GetBytes(16);
                algorithm.Key = pdb.GetBytes(32);

                byte[] cipherTextBytes = Convert.FromBase64String(base64Data);
                using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes, false))
                {
                    if (memoryStream.ReadByte() != 97)
                    {
                        throw new Exception("Bad format");
                    }

                    if (memoryStream.ReadByte() != 1)
                    {
                        throw new Exception("Bad format");
                    }

                    // The two header bytes have already been read, so only ciphertext reaches the
                    // decryptor.
                    using (StreamReader streamReader = new StreamReader(new CryptoStream(memoryStream, algorithm.CreateDecryptor(), CryptoStreamMode.Read), Encoding.UTF8))
                    {
                        ret = streamReader.ReadToEnd();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError("CryptUtils", "Salted Decrypt Failed: " + ex.ToString());
            return null;
        }
        return ret;
    }

    public static void SaveEncryptedString(string path,  string contents)
    {
        File.WriteAllText(path, SaltedEncrypt(contents, password));
        FileUtils.ConfigureFileForNoBackup(path);
    }

    /// <summary>
    /// Logs and returns null when the file is missing; otherwise returns SaltedDecrypt's result,
    /// which is also null on failure.
    /// </summary>
    public static string LoadEncryptedString(string path)
    {
        if( File.Exists(path))
        {
            return SaltedDecrypt(File.ReadAllText(path), password);
        }

        Logger.Log("CryptUtils", "Cannot load encrypted string. File does not exist: " + path);

        return null;
    }

    public static void EncryptFile(string path)
    {
        // The whole file is read as text, then replaced at the same path by its encrypted Base64
        // form.
        string text = File.ReadAllText(path);
        File.Delete(path);
        File.WriteAllText(path,  SaltedEncrypt(text, password));
    }

    public static string CalculateMD5Hash(string input)
	{
        // step 1, calculate MD5 hash from input
        MD5 md5 = MD5.Create();
        // ASCII encoding turns each non-ASCII character into '?', so inputs that differ only there
        // hash the same. The result is 32 uppercase hex characters.
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
        byte[] hash = md5.ComputeHash(inputBytes);

        // step 2, convert byte array to hex string
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("X2"));
        }
        return sb.ToString();
    }
}
