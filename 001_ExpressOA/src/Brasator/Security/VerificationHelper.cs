/*
 * Produces lowercase hex digests of UTF-8 text: 32 characters for MD5 and 64 for SHA-256.
 */
using System.Security.Cryptography;
using System.Text;

namespace Brasator.Security
{
    /// <summary>
    /// 摘要
    /// </summary>
    public static class VerificationHelper
    {
        /// <summary>
        /// MD5（UTF-8，小写十六进制 32 位）
        /// </summary>
        public static string GetMD5String32(string strText)
        {
            // A null text is hashed as the empty string instead of throwing.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(strText ?? ""))).ToLowerInvariant();
        }

        /// <summary>
        /// SHA-256（UTF-8，小写十六进制）
        /// </summary>
        public static string GetSHA256String(string strText)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(strText ?? ""))).ToLowerInvariant();
        }
    }
}
