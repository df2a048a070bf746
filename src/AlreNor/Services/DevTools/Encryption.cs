/*
 * Encrypts a string or integer score with Rijndael in CBC mode, using a fixed key and an
 * initialization vector built from a timestamp, and returns the result as Base64. Checking a value
 * re-encrypts the plaintext with the same timestamp and compares the two strings, so both sides
 * must use the same timestamp. A timestamp of zero makes GetIV use the current time from DataCache
 * instead.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using AlreNor.Services.DevTools.Cache;

namespace AlreNor.Services.DevTools {
    public static class Encryption {
        private const string ENCRYPTION_KEY = "YOUR_ENCRYPTION_KEY_HERE";

        /// <summary>
        /// The score is turned into its decimal text and then encrypted like any other string.
        /// </summary>
        public static string Encrypt(int score, double timestamp = 0) {
            return Encrypt(string.Empty + score, timestamp);
        }

        public static string Encrypt(string str, double timestamp = 0) {
            string iv = GetIV((long)timestamp);

            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Mode = CipherMode.CBC;
            rijndaelCipher.Padding = PaddingMode.PKCS7;
            rijndaelCipher.KeySize = 128;
            rijndaelCipher.BlockSize = 128;

            // The key text's UTF-8 bytes are copied into a zero-filled 32-byte buffer and cut off
            // if longer. Assigning a 32-byte Key makes the cipher use a 256-bit key, whatever
            // KeySize was set to before.
            byte[] pwdBytes = Encoding.UTF8.GetBytes(ENCRYPTION_KEY);
            byte[] keyBytes = new byte[32];
            int len = pwdBytes.Length;
            if (len > keyBytes.Length) {
                len = keyBytes.Length;
            }

            Array.Copy(pwdBytes, keyBytes, len);

            rijndaelCipher.Key = keyBytes;
            // The IV string is 16 single-byte letters, which gives exactly the 16 bytes a 128-bit
            // block needs.
            rijndaelCipher.IV = Encoding.UTF8.GetBytes(iv);
            ICryptoTransform transform = rijndaelCipher.CreateEncryptor();

            byte[] plainText = Encoding.UTF8.GetBytes(str);
            return Convert.ToBase64String(transform.TransformFinalBlock(plainText, 0, plainText.Length));
        }

        public static bool CheckEncryption(int score, string encryptedString, double timestamp) {
            return CheckEncryption(string.Empty + score, encryptedString, timestamp);
        }

        public static bool CheckEncryption(string str, string encryptedString, double timestamp) {
            // The IV depends only on the timestamp, so the same input and timestamp always give
            // the same ciphertext.
            string serverToken = Encrypt(str, timestamp);
            return encryptedString == serverToken;
        }

        private static string GetIV(long timestamp = 0) {
            string convertedStamp = string.Empty + (timestamp == 0 ? GetTimeStamp() : timestamp);
            string result = string.Empty;

            if (convertedStamp.Length < 8) {
                return string.Empty;
            }

            // Reads the last eight characters from right to left and prepends each one, so their
            // order is kept. A non-digit, such as a minus sign, maps to "A". For example,
            // 123456789 gives "CDEFGHIJ" and then "CDEFGHIJCDEFGHIJ".
            int count = convertedStamp.Length - 1;
            for (int i = 0; i < 8; i++) {
                if (!int.TryParse(string.Empty + convertedStamp[count - i], out int intVal)) {
                    intVal = 0;
                }

                result = GetCharFromInt(intVal) + result;
            }

            return result + result;
        }

        public static double GetTimeStamp() {
            return DataCache.GetTimeStamp();
        }

        private static string GetCharFromInt(int i) {
            switch (i) {
            case 0:
                return "A";
            case 1:
                return "B";
            case 2:
                return "C";
            case 3:
                return "D";
            case 4:
                return "E";
            case 5:
                return "F";
            case 6:
                return "G";
            case 7:
                return "H";
            case 8:
                return "I";
            case 9:
                return "J";
            default:
                return "A";
            }
        }
    }
}
