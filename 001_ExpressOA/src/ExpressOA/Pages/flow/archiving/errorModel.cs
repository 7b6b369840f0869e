/*
 * Shows the stored reason why the user's last archive or signing attempt stopped, and offers
 * LocalizerCertificate, which picks a localized certificate label from an XML string.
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
    public class errorModel : PageModel
    {
        private readonly IStringLocalizer<errorModel> _stringLocalizer;

        public errorModel(IStringLocalizer<errorModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public string strMessage;
        public void OnGet()
        {
            // 本用户最近一次归档、签名未完成的原因
            strMessage = flow_method.LastBackMessage;
        }

        public string LocalizerCertificate(string strCertificate)
        {
            XmlElement objXmlElement = null;
            XmlDocument objXmlCer = new();
            // A null resolver prevents external entities and DTDs from being fetched while
            // parsing.
            objXmlCer.XmlResolver = null;

            objXmlCer.LoadXml(strCertificate);

            // Both lookups are relative to the document node and match only the root element, so
            // root CN yields 11024 and any other root 11023; invalid XML throws from LoadXml.
            objXmlElement = (XmlElement)objXmlCer.SelectSingleNode("CN");

            if (objXmlElement != null)
            {

                objXmlElement = (XmlElement)objXmlCer.SelectSingleNode("OU");

                if (objXmlElement != null)
                {

                    return _stringLocalizer["11023"];
                }
                else
                {
                    return _stringLocalizer["11024"];
                }
            }
            else
            {

                return _stringLocalizer["11023"];
            }
        }

    }
}
