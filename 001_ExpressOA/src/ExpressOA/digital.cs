namespace ExpressOA
{
    /// <summary>
    /// 归档的签名证书
    /// </summary>
    public static class digital
    {
        /// <summary>
        /// 默认签名证书的主题
        /// </summary>
        public const string DefaultCertificateInfo = "CN=ExpressOA Archive, O=ExpressOA";

        /// <summary>
        /// 更新签名证书：在归档目录下签发新的 Sign.pfx
        /// </summary>
        public static void DigitalSignRelease()
        {
            PdfDigitalSignature.DigitalSignRelease(DefaultCertificateInfo, SimDiySet.UserPdfPath());
        }
    }
}
