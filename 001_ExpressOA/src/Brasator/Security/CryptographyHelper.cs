using System.Security.Cryptography;
using System.Text;

namespace Brasator.Security
{
    /// <summary>
    /// 对称解密
    /// </summary>
    public static class CryptographyHelper
    {
        /// <summary>
        /// AES-256-CBC 解密：密文为 Base64 的“16 字节 IV + 密文”，密钥为 key 的 SHA-256；结果为 UTF-8 文本
        /// </summary>
        public static string Decrypt(string strCipher, string strKey)
        {
            byte[] arrData = Convert.FromBase64String(strCipher);
            using Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(strKey));
            return Encoding.UTF8.GetString(aes.DecryptCbc(arrData.AsSpan(16), arrData.AsSpan(0, 16)));
        }
    }
}
