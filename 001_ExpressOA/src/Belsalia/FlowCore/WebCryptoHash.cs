/*
 * Static hash helpers that turn a string's UTF-8 bytes into a fixed-length text digest: SHA-512
 * and SM3 as Base64, MD5 as uppercase hex. A null input makes the UTF-8 encoding step throw.
 */
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Belsalia.FlowCore
{
    public class WebCryptoHash
    {
        /// <summary>
        /// 获取一个sha512的Base64值
        /// </summary>
        /// <param name="rawData">待加密内容</param>
        /// <returns>返回用SHA512后得到的定长Base64数值</returns>
        public static string Sha512Hash(string rawData)
        {
            HashAlgorithm sha512Algorithm = new SHA512Managed();
            byte[] bytHash = sha512Algorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(rawData));
            // 64 digest bytes always give 88 Base64 characters.
            return Convert.ToBase64String(bytHash);
        }


        /// <summary>
        /// 获取一个SM3的Base64值
        /// </summary>
        /// <param name="rawData">待加密内容</param>
        /// <returns>返回用SM3后得到的定长Base64数值</returns>
        public static string Sm3Hash(string rawData)
        {
            // Hashes the UTF-8 bytes with SM3 (GB/T 32905), like Sha512Hash does with SHA-512.
            Org.BouncyCastle.Crypto.Digests.SM3Digest sm3 = new Org.BouncyCastle.Crypto.Digests.SM3Digest();
            byte[] bytData = System.Text.Encoding.UTF8.GetBytes(rawData);
            // SM3 yields 32 bytes, so the result is always 44 Base64 characters.
            byte[] bytHash = new byte[sm3.GetDigestSize()];
            sm3.BlockUpdate(bytData, 0, bytData.Length);
            // DoFinal writes the digest into bytHash and resets the digest object.
            sm3.DoFinal(bytHash, 0);
            return Convert.ToBase64String(bytHash);
        }

        /// <summary>
        /// 获取一个MD5的hash值
        /// </summary>
        /// <param name="input">待加密的字符串</param>
        /// <returns>返回32位长度的16进制字符串</returns>
        public static string Md5HashString(string input)
        {
            // MD5 yields 16 bytes.
            HashAlgorithm md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
            System.Text.StringBuilder str = new System.Text.StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "X2" writes two uppercase hex digits per byte, so a byte of 10 becomes "0A" and
                // the 16 bytes give 32 characters.
                str.Append(hash[i].ToString("X2"));
            }
            return str.ToString();
        }
    }
}
