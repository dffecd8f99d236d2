/*
 * Encrypts and decrypts with Rijndael in CBC mode, using a key derived from a password string. The
 * string overloads convert text as UTF-8 and cipher text as Base64, so Decrypt(string) expects the
 * output of Encrypt(string) made with the same key.
 */
using System;
using System.Text;
using UnityEngine;
using System.Security.Cryptography;

namespace GalsaNia.UnityPlugins.Game.Util {
    public class CryptoUtil {
        public static string Encrypt(string content, string key) {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] bytes = encoding.GetBytes(content);
            byte[] crypt = Encrypt(bytes, key);
            return Convert.ToBase64String(crypt);
        }

        public static string Decrypt(string content, string key) {
            UTF8Encoding encoding = new UTF8Encoding();
            // Input that is not valid Base64 makes Convert.FromBase64String throw a
            // FormatException before any decryption happens.
            byte[] bytes = Convert.FromBase64String(content);
            byte[] crypt = Decrypt(bytes, key);
            return encoding.GetString(crypt);
        }

        public static byte[] Encrypt(byte[] content, string key) {
            ICryptoTransform transform = GetAlgorithm(key).CreateEncryptor();
            return transform.TransformFinalBlock(content, 0, content.Length);
        }
        public static byte[] Decrypt(byte[] content, string key) {
            ICryptoTransform transform = GetAlgorithm(key).CreateDecryptor();
            return transform.TransformFinalBlock(content, 0, content.Length);
        }

        /// <summary>
        /// PasswordDeriveBytes turns the password and a fixed salt into 32 bytes, which gives a
        /// 256-bit key. Padding stays at the PKCS7 default. The IV byte count must match the
        /// default 16-byte block size, or assigning it throws.
        /// </summary>
        private static SymmetricAlgorithm GetAlgorithm(string key) {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(key, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Key = pdb.GetBytes(32);
            rijndaelManaged.IV = Encoding.UTF8.GetBytes("IV_PLACEHOLDER16");
            rijndaelManaged.Mode = CipherMode.CBC;
            return rijndaelManaged;
        }
    }
}
