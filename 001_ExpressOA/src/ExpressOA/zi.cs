/*
 * Reports whether a password-less PKCS#12 file can be used for signing. It must load, hold a
 * private key, and fall inside its validity window at the current local time.
 */
using System.Security.Cryptography.X509Certificates;

namespace ExpressOA
{
    /// <summary>
    /// 签名证书检查
    /// </summary>
    public class zi
    {
        /// <summary>
        /// 证书（无密码的 PKCS#12 文件）可用：能读出、带私钥且在有效期内
        /// </summary>
        public bool ZhengshuJinguoYanzheng(string pfxPath)
        {
            try
            {
                using X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12FromFile(pfxPath, "");
                return certificate.HasPrivateKey && certificate.NotBefore <= DateTime.Now && DateTime.Now <= certificate.NotAfter;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // Load failures of the CryptographicException kind become false; other exception
                // types still propagate to the caller.
                return false;
            }
        }
    }
}
