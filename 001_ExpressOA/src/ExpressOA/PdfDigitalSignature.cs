/*
 * Signs PDF files in place with a certificate read from a PKCS#12 file that has an empty password,
 * and issues such certificates. PdfDigitalSign and ContractSign differ only in the signature
 * options they fill in. Both hand off to the private Sign, which loads the certificate, reads the
 * whole PDF into memory, attaches an invisible SHA-256 signature through PDFsharp's
 * DigitalSignatureHandler and saves over the same path. DigitalSignRelease writes a Sign.pfx in
 * the form that Sign expects to load.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Signatures;

namespace ExpressOA
{
    /// <summary>
    /// PDF 数字签名（PDFsharp，证书为无密码的 PKCS#12 文件）与签名证书的签发
    /// </summary>
    public static class PdfDigitalSignature
    {
        /// <summary>
        /// 以证书 pfx_path 给 pdfFullPath 加不可见的数字签名（原文件被签名后的文件替换）；失败时 strErr 为原因
        /// </summary>
        public static void PdfDigitalSign(string pfx_path, string pdfFullPath, string reason, string location, out string strErr)
        {
            // strErr is cleared first, so the caller sees an empty string on success. Only a
            // missing certificate file is reported through it; exceptions raised inside Sign are
            // not caught here and reach the caller.
            strErr = "";
            if (!File.Exists(pfx_path))
            {
                strErr = "证书文件不存在：" + pfx_path;
                return;
            }
            Sign(pfx_path, pdfFullPath, new DigitalSignatureOptions { Reason = reason, Location = location, AppName = "ExpressOA" });
        }

        /// <summary>
        /// 签发签名证书：主题取 strCertInfo 中的 CN、O、OU、L、ST、C、E（其余项不用），自签名，两年有效，写为 strTempPath 下的 Sign.pfx（无密码）
        /// </summary>
        public static void DigitalSignRelease(string strCertInfo, string strTempPath)
        {
            X500DistinguishedNameBuilder subject = new X500DistinguishedNameBuilder();
            // Each comma-separated item is split at its first '=' only, so a value that contains
            // '=' stays whole. Items without '=', items with an empty value and unknown keys are
            // all skipped: "CN=Archive, O=Dept, X=1" adds CN and O and ignores X.
            foreach (string strItem in (strCertInfo ?? "").Split(','))
            {
                string[] pair = strItem.Split('=', 2);
                string strValue = pair.Length == 2 ? pair[1].Trim() : "";
                if (strValue == "")
                    continue;
                switch (pair[0].Trim())
                {
                    case "CN": subject.AddCommonName(strValue); break;
                    case "O": subject.AddOrganizationName(strValue); break;
                    case "OU": subject.AddOrganizationalUnitName(strValue); break;
                    case "L": subject.AddLocalityName(strValue); break;
                    case "ST": subject.AddStateOrProvinceName(strValue); break;
                    // A country is added only when it has exactly two characters, so a value such
                    // as "CHN" is dropped instead of being passed to the builder.
                    case "C": if (strValue.Length == 2) subject.AddCountryOrRegion(strValue); break;
                    case "E": subject.AddEmailAddress(strValue); break;
                }
            }
            using RSA rsa = RSA.Create(2048);
            CertificateRequest request = new CertificateRequest(subject.Build(), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Key usage is limited to digital signature and non-repudiation and is marked
            // critical, which fits its use for signing PDFs in this class.
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
            using X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddMinutes(-5), DateTimeOffset.Now.AddYears(2));
            Directory.CreateDirectory(strTempPath);
            // The file is exported without a password, matching the empty password Sign uses when
            // loading it. An existing Sign.pfx in the folder is overwritten.
            File.WriteAllBytes(Path.Combine(strTempPath, "Sign.pfx"), certificate.Export(X509ContentType.Pkcs12));
        }

        /// <summary>
        /// 合同签名：以证书 strInFilePath 给文档 strTempPath（PDF）签名，签名人 strName，说明 strContractInfo；
        /// 签名不可见，位置 intX、intY 不用
        /// </summary>
        public static void ContractSign(string strInFilePath, string strName, int intX, int intY, string strContractInfo, string strTempPath, string strFilever)
        {
            // The reason is the contract info followed directly by the signer name, with no
            // separator: "Contract A" and "Signer" give "Contract ASigner". strFilever is stored
            // as the application name.
            Sign(strInFilePath, strTempPath, new DigitalSignatureOptions { Reason = strContractInfo + strName, ContactInfo = strName, AppName = strFilever });
        }

        /// <summary>
        /// 文件名中不能用的字符换为下划线
        /// </summary>
        public static string FileNameRectify(string strFileName)
        {
            string strResult = strFileName ?? "";
            // The platform's invalid file-name characters are joined by a fixed set of
            // Windows-reserved characters, so names are cleaned the same way on systems whose own
            // set is smaller. Characters that appear in both sets are simply replaced twice. For
            // example, "a:b?.pdf" becomes "a_b_.pdf".
            foreach (char c in Path.GetInvalidFileNameChars().Concat(new[] { '\\', ':', '*', '?', '"', '<', '>', '|' }))
            {
                strResult = strResult.Replace(c, '_');
            }
            return strResult;
        }

        /// <summary>
        /// 当前文档临时文件的文件名
        /// </summary>
        public static string AttachName
        {
            get
            {
                // The value comes from the session-backed flow_attach path, so it depends on the
                // current request's user.
                return Path.GetFileName(flow_attach.strAttachTempPath);
            }
        }

        /// <summary>
        /// The PDF is copied into a MemoryStream before it is opened, so the document is read from
        /// memory rather than from the file that Save then overwrites.
        /// </summary>
        private static void Sign(string pfxPath, string pdfPath, DigitalSignatureOptions options)
        {
            using X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12FromFile(pfxPath, "");
            using MemoryStream source = new MemoryStream(File.ReadAllBytes(pdfPath));
            using PdfDocument document = PdfReader.Open(source, PdfDocumentOpenMode.Modify);
            // This registers the signer on the document; the signature itself is written during
            // the Save that follows.
            DigitalSignatureHandler.ForDocument(document, new PdfSharpDefaultSigner(certificate, PdfMessageDigestType.SHA256), options);
            document.Save(pdfPath);
        }
    }
}
