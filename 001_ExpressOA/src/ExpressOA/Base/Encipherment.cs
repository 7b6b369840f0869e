using System.Security.Cryptography;
using System.Text;

namespace ExpressOA.Base
{
    /// <summary>
    /// 摘要加密
    /// </summary>
    public static class Encipherment
    {
        /// <summary>
        /// MD5 摘要（UTF-8，小写十六进制 32 位）
        /// </summary>
        public static string Encrypt5(string strText, MD5 md5)
        {
            return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(strText ?? ""))).ToLowerInvariant();
        }

        /// <summary>
        /// MD5 摘要，取前 intLength 位（16 或 32）
        /// </summary>
        public static string Encrypt5(string strText, int intLength, MD5 md5)
        {
            string strHash = Encrypt5(strText, md5);
            return intLength > 0 && intLength < strHash.Length ? strHash.Substring(0, intLength) : strHash;
        }
    }
}
