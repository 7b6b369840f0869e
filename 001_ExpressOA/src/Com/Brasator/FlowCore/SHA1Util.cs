using System.Security.Cryptography;
using System.Text;

namespace Com.Brasator.FlowCore
{
    /// <summary>
    /// SHA-1 摘要
    /// </summary>
    public static class SHA1Util
    {
        /// <summary>
        /// 文本（UTF-8）的 SHA-1 摘要，大写十六进制
        /// </summary>
        public static string EncodeCalcHash(string text)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text ?? "")));
        }
    }
}
