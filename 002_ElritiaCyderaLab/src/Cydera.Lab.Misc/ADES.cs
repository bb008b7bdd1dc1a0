/*
 * Encrypts and decrypts strings with TripleDES, using a key and IV derived from two configured
 * strings. Encrypt and Decrypt each call InitKeyAndIV on first use. It hashes each configured
 * string with SHA-1 and keeps the leading bytes in the static key and iv arrays, which later calls
 * reuse. Encrypt turns UTF-8 text into Base64 ciphertext and Decrypt reverses it, so both sides
 * must run with the same configured strings.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Configuration;

namespace Cydera.Lab.Misc
{
    /// <summary>
    /// 基于DES的算法类，加密后返回字符串是Base64字符串，不适合内存较小的处理
    /// </summary>
    public class ADES
    {
        /// <summary>
        /// 加密解密密钥
        /// 16位密钥，取配置项ADESKey，未配置时用默认值
        /// </summary>
        public static string key_string = ConfigurationManager.AppSettings["ADESKey"] ?? "1234567890123456";
        /// <summary>
        /// iv字符串，改为8位，取配置项ADESIV，未配置时用默认值
        /// </summary>
        private static string iv_string = ConfigurationManager.AppSettings["ADESIV"] ?? "12345678";

        /// <summary>
        /// A null array is what makes Encrypt or Decrypt run the derivation. Once these are filled,
        /// changing key_string or iv_string has no effect on the bytes in use.
        /// </summary>
        private static byte[] key = null;
        private static byte[] iv = null;

        /// <summary>
        /// 初始化密钥
        /// </summary>
        private static void InitKeyAndIV()
        {
            key = new byte[16];
            iv = new byte[8];
            HashAlgorithm sha = HashAlgorithm.Create("sha1");
            // ASCII encoding turns every non-ASCII character into '?', so settings that differ
            // only in such characters produce the same key.
            byte[] hash1 = sha.ComputeHash(System.Text.Encoding.ASCII.GetBytes(key_string));
            byte[] hash2 = sha.ComputeHash(System.Text.Encoding.ASCII.GetBytes(iv_string));
            // SHA-1 yields 20 bytes. The first 16 of the key hash form a two-part TripleDES key,
            // and the first 8 of the IV hash match the 8-byte block size.
            for (int i = 0; i < key.Length; i++)
            {
                key[i] = hash1[i];
            }
            for (int j = 0; j < iv.Length; j++)
            {
                iv[j] = hash2[j];
            }
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="data">待加密字符串</param>
        public static String Encrypt(String data)
        {
            if (key == null || iv == null)
            {
                InitKeyAndIV();
            }
            // A null data makes GetBytes throw ArgumentNullException, since Encrypt has no
            // empty-input check.
            Byte[] byData = System.Text.Encoding.UTF8.GetBytes(data);
            MemoryStream ms = new MemoryStream();
            TripleDESCryptoServiceProvider TripleDES = new TripleDESCryptoServiceProvider();
            // The provider's defaults of CBC mode and PKCS7 padding apply, and FlushFinalBlock
            // writes the padded last block before ms is read. Example: 5 UTF-8 bytes pad to one
            // 8-byte block, giving 12 Base64 characters; 8 bytes pad to 16, giving 24.
            CryptoStream cs = new CryptoStream(ms, TripleDES.CreateEncryptor(key, iv), CryptoStreamMode.Write);
            cs.Write(byData, 0, byData.Length);
            cs.FlushFinalBlock();
            String returnString = Convert.ToBase64String(ms.ToArray());
            ms.Close();
            cs.Close();
            return returnString;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="data">待解密字符串</param>
        public static String Decrypt(String data)
        {
            // Null or empty input returns an empty string without deriving keys. Text that is not
            // valid Base64 makes FromBase64String throw FormatException.
            if (string.IsNullOrEmpty(data))
            {
                return "";
            }
            if (key == null || iv == null)
            {
                InitKeyAndIV();
            }
            Byte[] byData = Convert.FromBase64String(data);
            MemoryStream ms = new MemoryStream();
            TripleDESCryptoServiceProvider TripleDES = new TripleDESCryptoServiceProvider();
            CryptoStream cs = new CryptoStream(ms, TripleDES.CreateDecryptor(key, iv), CryptoStreamMode.Write);
            cs.Write(byData, 0, byData.Length);
            // A wrong key or IV, or damaged ciphertext, usually surfaces here as a
            // CryptographicException when the padding check fails.
            cs.FlushFinalBlock();
            String returnString = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            cs.Close();
            ms.Close();
            return returnString;
        }

    }
}
