/*
 * Computes an MD5 digest of a string's UTF-8 bytes and returns it as hexadecimal text, with a new
 * hash object for each call.
 */
using System.Security.Cryptography;
using System.Text;

namespace ComponentParts
{
    public static class CryptionCommon
    {
        /// <summary>
        /// MD5 摘要（UTF-8，32 位小写十六进制）
        /// </summary>
        public static string MD5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                // A null input is hashed as an empty string, so MD5(null) and MD5("") give the
                // same result.
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")))
                {
                    // Each byte becomes two lowercase hex digits, so the 16-byte digest always
                    // yields 32 characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
