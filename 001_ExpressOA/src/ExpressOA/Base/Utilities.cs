/*
 * Hashes a password the same way login does. The input bytes are decoded as UTF-8 text, then the
 * configured algorithm is chosen.
 */
using System.Text;
using Belsalia.FlowCore;
using Brasator.FlowCore;

namespace ExpressOA.Base
{
    /// <summary>
    /// 工具类
    /// </summary>
    public static partial class Utilities
    {
        /// <summary>
        /// 加密
        /// </summary>
        public static class Crypto
        {
            /// <summary>
            /// 口令散列，与登录校验相同：LoginManager:SM3PasswordEnable 开启时为 SM3，否则为 SHA-512（Base64）
            /// </summary>
            public static string Hash(byte[] data)
            {
                // The hash functions take text, so the bytes must be valid UTF-8 to round-trip.
                string strRawData = Encoding.UTF8.GetString(data);
                // A new LoginManager is built from configuration on each call, so a change to the
                // SM3 setting takes effect on the next hash.
                return new LoginManager(AppSettings.Configuration()).SM3PasswordEnable ? WebCryptoHash.Sm3Hash(strRawData) : WebCryptoHash.Sha512Hash(strRawData);
            }
        }
    }
}
