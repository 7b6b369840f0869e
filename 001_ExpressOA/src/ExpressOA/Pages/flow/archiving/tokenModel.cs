/*
 * Reports the signing certificate's subject and validity range on GET, and maps an XML certificate
 * description to a localized label. The certificate is read from Files/Sign.pfx under the app base
 * directory. strTokenInfo stays null when that file is absent.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Xml;

namespace ExpressOA.Pages.flow.archiving
{

    [Authorize]
    public class tokenModel : PageModel
    {
        private readonly IStringLocalizer<tokenModel> _stringLocalizer;

        public tokenModel(IStringLocalizer<tokenModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public string strTokenInfo;

        public void OnGet()
        {
            // 签名证书（Files/Sign.pfx）的主题与有效期；没有证书时为空
            string strInFilePath = AppDomain.CurrentDomain.BaseDirectory + "Files/Sign.pfx";
            if (System.IO.File.Exists(strInFilePath))
            {
                // The using declaration disposes the loaded certificate when OnGet returns.
                using var objCertificate = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadPkcs12FromFile(strInFilePath, "");
                // Format: subject followed by NotBefore and NotAfter as yyyy-MM-dd in parentheses,
                // separated by " - ".
                strTokenInfo = objCertificate.Subject + " (" + objCertificate.NotBefore.ToString("yyyy-MM-dd") + " - " + objCertificate.NotAfter.ToString("yyyy-MM-dd") + ")";
            }
        }

        /// <summary>
        /// Returns 11015 when the XML root element is CN, and 11014 for any other root; both
        /// lookups only see the root.
        /// </summary>
        public string LocalizerCertificate(string strCertificate)
        {
            XmlElement objXmlElement = null;
            XmlDocument objXmlCer = new();
            // A null XmlResolver stops the parser from resolving external resources.
            objXmlCer.XmlResolver = null;

            // Malformed XML throws here and is not caught by this method.
            objXmlCer.LoadXml(strCertificate);
            objXmlElement = (XmlElement)objXmlCer.SelectSingleNode("CN");

            if (objXmlElement != null)
            {
                objXmlElement = (XmlElement)objXmlCer.SelectSingleNode("OU");

                if (objXmlElement != null)
                {
                    return _stringLocalizer["11014"];
                }
                else
                {
                    return _stringLocalizer["11015"];
                }
            }
            else
            {
                return _stringLocalizer["11014"];
            }
        }
    }
}
