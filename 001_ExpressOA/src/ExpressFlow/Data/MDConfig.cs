using System.Security.Cryptography;
using System.Text;
using FlowCore;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单数据库的设置：连接与链接参数的加密
    /// </summary>
    public class MDConfig
    {
        /// <summary>
        /// 数据库连接
        /// </summary>
        public string ConnectionString => DbConfig.ConnectionString;

        /// <summary>
        /// 加密链接参数：AES-256-CBC，Base64 的“16 字节 IV + 密文”（Brasator.Security.CryptographyHelper.Decrypt 可解），
        /// 密钥为数据库连接的 SHA-256；结果已作 URL 编码
        /// </summary>
        public string RecruitSecurityParameter(string paramData)
        {
            using Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(ConnectionString ?? ""));
            aes.GenerateIV();
            byte[] arrCipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(paramData ?? ""), aes.IV);
            return Uri.EscapeDataString(Convert.ToBase64String(aes.IV.Concat(arrCipher).ToArray()));
        }
    }
}
