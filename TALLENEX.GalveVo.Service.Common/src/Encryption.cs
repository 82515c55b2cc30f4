/*
 * Encrypts and decrypts strings and files with RijndaelManaged. The key and IV are derived through
 * Rfc2898DeriveBytes from the class's constant password and salt. Text results are Base64 of the
 * cipher bytes of the UTF-16 input, so EncryptText and DecryptText round-trip only with each
 * other. The Try variants catch every failure and report it as false with a null output. All the
 * other public methods let exceptions propagate.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TALLENEX.GalveVo.Service.Common
{
    public class Encryption
    {
        #region Private fields

        private const string Pwd = "ENCRYPTION_PASSWORD_PLACEHOLDER";

        #endregion

        #region Private Methods

        private static string Encrypt(string inputText, string password)
        {
            using (var aesAlg = new RijndaelManaged())
            {
                // Encoding.Unicode is UTF-16LE, so "ab" becomes 4 bytes. Decrypt must decode with
                // the same encoding.
                var plainText = Encoding.Unicode.GetBytes(inputText);
                var salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

                var secretKey = new Rfc2898DeriveBytes(password, salt);
                // The key and IV come from one derived-bytes stream, in this order: the first 32
                // bytes become the key and the next 16 the IV. The 16 bytes match the default
                // 128-bit block size. Swapping the two calls would give different values and break
                // decryption of existing data.
                var crypto = aesAlg.CreateEncryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));
                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(
                        memoryStream,
                        crypto,
                        CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainText, 0, plainText.Length);
                        // FlushFinalBlock writes the padded last block before the buffer is read,
                        // and reading memoryStream first would miss that block. A 4-byte input
                        // yields one 16-byte block, which is 24 Base64 characters.
                        cryptoStream.FlushFinalBlock();
                        var cipherBytes = memoryStream.ToArray();
                        memoryStream.Close();
                        cryptoStream.Close();
                        return Convert.ToBase64String(cipherBytes);
                    }
                }
            }
        }

        private static string Decrypt(string inputText, string password)
        {
            using (var aesAlg = new RijndaelManaged())
            {
                // Input that is not Base64 throws FormatException here. Cipher text made with a
                // different key or damaged in transit usually throws CryptographicException when
                // padding is removed.
                var encryptedText = Convert.FromBase64String(inputText);
                var salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
                var secretKey = new Rfc2898DeriveBytes(password, salt);
                var crypto = aesAlg.CreateDecryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));
                using (var memoryStream = new MemoryStream(encryptedText))
                {
                    using (var cryptoStream = new CryptoStream(
                        memoryStream,
                        crypto,
                        CryptoStreamMode.Read))
                    {
                        // Padding only adds bytes, so a buffer of the cipher length is big enough
                        // for the plain text. Only the first decryptedCount bytes are decoded.
                        var plainText = new byte[encryptedText.Length];
                        var decryptedCount = cryptoStream.Read(plainText, 0, plainText.Length);

                        memoryStream.Close();
                        cryptoStream.Close();

                        return Encoding.Unicode.GetString(plainText, 0, decryptedCount);
                    }
                }
            }
        }

        private static void EncryptFile(string inFilePath, string outFilePath, string password)
        {
            using (var aesAlg = new RijndaelManaged())
            {
                // Other readers may keep the input file open. FileMode.Create overwrites any
                // existing output file.
                using (
                    var inFile = new FileStream(
                        inFilePath,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.Read))
                {
                    using (
                        var outFile = new FileStream(
                            outFilePath,
                            FileMode.Create,
                            FileAccess.Write))
                    {
                        var salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
                        var secretKey = new Rfc2898DeriveBytes(password, salt);
                        var crypto = aesAlg.CreateEncryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));
                        using (var cryptoStream = new CryptoStream(outFile, crypto, CryptoStreamMode.Write))
                        {
                            int data;
                            // Copies byte by byte through the CryptoStream. Closing the
                            // CryptoStream writes the final padded block and also closes outFile,
                            // so the later Close calls have no further effect.
                            while ((data = inFile.ReadByte()) != -1)
                            {
                                cryptoStream.WriteByte((byte) data);
                            }
                            cryptoStream.Close();
                        }
                        inFile.Close();
                        outFile.Close();
                    }
                }
            }
        }

        private static void DecryptFile(string inFilePath, string outFilePath, string password)
        {
            using (var aesAlg = new RijndaelManaged())
            {
                using (var inFile = new FileStream(inFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (
                        var outFile = new FileStream(
                            outFilePath,
                            FileMode.Create,
                            FileAccess.Write))
                    {
                        var salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
                        var secretKey = new Rfc2898DeriveBytes(password, salt);
                        var crypto = aesAlg.CreateDecryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));
                        using (var cryptoStream = new CryptoStream(inFile, crypto, CryptoStreamMode.Read))
                        {
                            int data;
                            // The read loop ends once padding is removed and -1 is returned. A
                            // wrong key or a damaged file makes the final read throw, after
                            // earlier bytes have already been written to the output.
                            while ((data = cryptoStream.ReadByte()) != -1)
                            {
                                outFile.WriteByte((byte) data);
                            }
                            cryptoStream.Close();
                        }
                        inFile.Close();
                        outFile.Close();
                    }
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Any exception, including ArgumentNullException for a null inputText, is caught and
        /// turned into false with a null output.
        /// </summary>
        public static bool TryEncrypt(string inputText, out string outputText)
        {
            try
            {
                outputText = Encrypt(inputText, Pwd);
                return true;
            }
            catch
            {
                outputText = null;
                return false;
            }
        }

        /// <summary>
        /// Bad Base64, a wrong key or null input all give false and a null output rather than an
        /// exception.
        /// </summary>
        public static bool TryDecrypt(string inputText, out string outputText)
        {
            try
            {
                outputText = Decrypt(inputText, Pwd);
                return true;
            }
            catch
            {
                outputText = null;
                return false;
            }
        }

        public static string EncryptText(string inputText)
        {
            return Encrypt(inputText, Pwd);
        }

        public static string DecryptText(string inputText)
        {
            return Decrypt(inputText, Pwd);
        }

        public static void EncryptFile(string inFilePath, string outFilePath)
        {
            EncryptFile(inFilePath, outFilePath, Pwd);
        }

        public static void DecryptFile(string inFilePath, string outFilePath)
        {
            DecryptFile(inFilePath, outFilePath, Pwd);
        }
        #endregion
    }
}
