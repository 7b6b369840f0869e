using System.Security.Cryptography;
using System.Text;

namespace ExpressOA.Code
{
    /// <summary>
    /// SHA-1 散列
    /// </summary>
    public static class sha1
    {
        /// <summary>
        /// UTF-8 文本的 SHA-1 值（40 位小写十六进制）
        /// </summary>
        public static string Hash(string strText)
        {
            return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(strText)));
        }
    }
}
