/*
 * Converts strings to and from a Base64 form in which nine characters (\ / : * ? " < > |) are
 * swapped for fixed tokens, and DES-encrypts or decrypts strings into and out of Base64. The
 * encode and decode methods apply the same token list in opposite directions, so text must be
 * decoded with the list it was encoded with. The DES pair shares one IV array and needs the same
 * key for both directions. Most failures return the input string instead of throwing.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 转换格式的类
    /// </summary>
    class Base64CodeHelper
    {
        /// <summary>
        /// Pairs of (character, token) that Base64Encode applies in list order and Base64Decode
        /// reverses. Of these characters only '/' belongs to the Base64 alphabet, so only its token
        /// can appear in encoder output. Example: "???" is 3F 3F 3F, whose Base64 is "Pz8/", which
        /// becomes "Pz8Sgf-fafAFv-Gshghgg".
        /// </summary>
        private static List<(string, string)> specialCode = new List<(string, string)>
        {
            ("\\", "QWE-abAtyc-Hssahfa"),
            ("/", "Sgf-fafAFv-Gshghgg"),
            (":", "ASs-gsvvas-Lksghss"),
            ("*", "Sfg-SKshha-vaffaLk"),
            ("?", "GHS-Fgshsj-RFgsaka"),
            ("\"", "IJg-hssffI-hsjjkYG"),
            ("<", "HGs-Fshtah-hadPjhE"),
            (">", "Gfs-FSkshh-Fskkhsg"),
            ("|", "DFr-EfsasO-FSdvasA")
        };

        public static string Base64Encode(string source)
        {
            return Base64Encode(Encoding.UTF8, source);
        }

        public static string Base64Encode(Encoding encodeType, string source)
        {
            string result = string.Empty;
            // GetBytes runs outside the try, so its exceptions reach the caller. Only a failure
            // inside the try makes the method return the source text unchanged.
            byte[] buffer = encodeType.GetBytes(source);
            try
            {
                result = System.Convert.ToBase64String(buffer);
                foreach ((string, string) item in specialCode)
                {
                    result = result.Replace(item.Item1, item.Item2);
                }
            }
            catch
            {
                result = source;
            }
            return result;
        }

        public static string Base64Decode(string result)
        {
            return Base64Decode(Encoding.UTF8, result);
        }

        public static string Base64Decode(Encoding encodeType, string result)
        {
            string decode = string.Empty;
            // Tokens are turned back into their characters before parsing. FromBase64String is
            // outside the try, so malformed input throws to the caller. Only a failing GetString
            // is caught.
            foreach ((string, string) item in specialCode)
            {
                result = result.Replace(item.Item2, item.Item1);
            }
            byte[] bytes = System.Convert.FromBase64String(result);
            try
            {
                decode = encodeType.GetString(bytes);
            }
            catch
            {
                // On a GetString failure the result is the token-restored Base64 text, not the
                // caller's original string.
                decode = result;
            }
            return decode;
        }

        #region === 字符串加密解密 ===
        //密匙
        private static byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// DES加密字符串
        /// </summary>
        /// <param name="encryptString">待加密的字符串</param>
        /// <param name="encryptKey">加密密钥,要求为8位</param>
        /// <returns>加密成功返回加密后的字符串，失败返源串</returns>
        public static string EncryptDES(string encryptString, string encryptKey)
        {
            // The key is the first 8 characters of encryptKey as UTF-8. A key shorter than 8
            // characters makes Substring throw, and non-ASCII characters yield more than 8 bytes,
            // which DES rejects. Either way the catch returns the plaintext unchanged. The IV is
            // the shared Keys array, so DecryptDES must use the same array.
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
                byte[] rgbIv = Keys;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIv), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock pads and writes the last 8-byte block; without it the ciphertext
                // would be incomplete. With the default PKCS7 padding, a 5-byte input becomes 8
                // bytes (12 Base64 characters), and an 8-byte input gains a full padding block and
                // becomes 16 bytes (24 characters).
                cStream.FlushFinalBlock();
                return System.Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                return encryptString;
            }
        }

        /// <summary>
        /// DES解密字符串
        /// </summary>
        /// <param name="decryptString">待解密的字符串</param>
        /// <param name="decryptKey">解密密钥,要求为8位,和加密密钥相同</param>
        /// <returns>解密成功返回解密后的字符串，失败返源串</returns>
        public static string DecryptDES(string decryptString, string decryptKey)
        {
            // Reverses EncryptDES. The input must be its Base64 output, made with the same
            // 8-character key prefix. Invalid Base64, a short key, or a padding error (the usual
            // result of a wrong key) all make the method return the input unchanged.
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
                byte[] rgbIv = Keys;
                byte[] inputByteArray = System.Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIv), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                return decryptString;
            }
        }
        #endregion
    }
}
