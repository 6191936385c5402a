/*
 * Keeps two usage counters, one for conversions and one for previews. Each is stored as an
 * AES-encrypted, Base64 text file in a fixed system folder, with a file name that includes the
 * tool index. Each Increment method reads its counter through the matching Return method, adds one
 * and writes the encrypted result back, so the Return methods alone decide the current value.
 * Encrypt and Decrypt share one static key and IV, so text written by Encrypt is read back by
 * Decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Document_Viewer.Services
{
    public class DemoLimit
    {
        // Security Components
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY_0000000000000000");
        private static readonly byte[] IV = Encoding.UTF8.GetBytes("PLACEHOLDER_IV00");

        // Folder in SysWOW64 (Requires Admin rights)
        private static readonly string FolderPath = @"C:\Windows\SysWOW64\SST";

        /// <summary>
        /// Both paths are computed once, when the class is first used, so tools with different
        /// indexes keep separate counter files in the same folder.
        /// </summary>
        private static readonly string FilePath = Path.Combine(FolderPath, $"SCL_{ApplicationConfig.GetObject.GetToolObject().GetToolIndex()}.txt");
        private static readonly string FilePath2 = Path.Combine(FolderPath, $"SPL_{ApplicationConfig.GetObject.GetToolObject().GetToolIndex()}.txt");
        // Increase the conversion count by one
        public static void IncrementCount()
        {
            try
            {
                if (!Directory.Exists(FolderPath))
                    Directory.CreateDirectory(FolderPath);

                // 1. Read current count
                int currentCount = ReturnCount();
                // A missing or unreadable file reads as 0, so the first call writes 1; a file
                // holding 4 becomes 5.
                int newCount = currentCount + 1;

                // 2. Encrypt the new number
                string encryptedNewCount = Encrypt(newCount.ToString());

                // 3. Save it back to file
                File.WriteAllText(FilePath, encryptedNewCount);
            }
            catch (UnauthorizedAccessException)
            {
                // This exception leaves the catch block, so the general catch below does not wrap
                // it; other failures are rewrapped with only their message, dropping the original
                // exception type.
                throw new Exception("Access Denied: Please run the application as Administrator to write to SysWOW64.");
            }
            catch (Exception ex)
            {
                throw new Exception("Error updating demo count: " + ex.Message);
            }
        }

        /// <summary>
        /// Same read, add one, write sequence as IncrementCount, but for the preview counter in
        /// FilePath2.
        /// </summary>
        public static void IncrementPreviewCount()
        {
            try
            {
                if (!Directory.Exists(FolderPath))
                    Directory.CreateDirectory(FolderPath);

                // 1. Read current count
                int currentCount = ReturnPreviewCount();
                int newCount = currentCount + 1;

                // 2. Encrypt the new number
                string encryptedNewCount = Encrypt(newCount.ToString());

                // 3. Save it back to file
                File.WriteAllText(FilePath2, encryptedNewCount);
            }
            catch (UnauthorizedAccessException)
            {
                throw new Exception("Access Denied: Please run the application as Administrator to write to SysWOW64.");
            }
            catch (Exception ex)
            {
                throw new Exception("Error updating demo count: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the current count WITHOUT incrementing it.
        /// </summary>
        public static int ReturnCount()
        {
            try
            {
                // Every failure path returns 0: no file, blank text, Base64 or decryption errors,
                // or decrypted text that is not an integer.
                if (!File.Exists(FilePath))
                    return 0;

                string encryptedText = File.ReadAllText(FilePath);
                if (string.IsNullOrWhiteSpace(encryptedText))
                    return 0;

                // Decrypt to get the number
                string decryptedText = Decrypt(encryptedText);

                if (int.TryParse(decryptedText, out int count))
                    return count;

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the preview count WITHOUT incrementing it.
        /// </summary>
        public static int ReturnPreviewCount()
        {
            try
            {
                // Mirrors ReturnCount for FilePath2, with the same fallback to 0.
                if (!File.Exists(FilePath2))
                    return 0;

                string encryptedText = File.ReadAllText(FilePath2);
                if (string.IsNullOrWhiteSpace(encryptedText))
                    return 0;

                // Decrypt to get the number
                string decryptedText = Decrypt(encryptedText);

                if (int.TryParse(decryptedText, out int count))
                    return count;

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        public static string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = IV;
                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (var ms = new MemoryStream())
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    // The writer is disposed before ToArray so the CryptoStream writes its final
                    // padded block; reading the stream earlier would return incomplete ciphertext.
                    using (var sw = new StreamWriter(cs))
                    {
                        sw.Write(plainText);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string Decrypt(string cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = IV;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                // Input must be Base64 of ciphertext made with the same key and IV; otherwise
                // FromBase64String or the decryptor throws, which the Return methods turn into 0.
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                using (var ms = new MemoryStream(cipherBytes))
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (var sr = new StreamReader(cs))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
