/*
 * Builds an error page from a status code. The code arrives as error_code, its English reason
 * phrase is looked up in the localizer to make the title, and the code itself becomes the text
 * shown. The "openEndpoints" rate-limiting policy applies.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;
using System.Xml.Serialization;
using Microsoft.AspNetCore.RateLimiting;

namespace ExpressOA.Pages.errors
{
    [EnableRateLimiting("openEndpoints")]
    public class indexModel : PageModel
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IHttpClientFactory httpClientFactory, IStringLocalizer<indexModel> stringLocalizer)
        {
            _httpClientFactory = httpClientFactory;
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// SupportsGet lets this bind on GET requests, which plain BindProperty skips.
        /// </summary>
        [BindProperty(Name = "error_code", SupportsGet = true)]
        public string strCode { get; set; }

        private string strMessage;

        public string strTitle;

        public string strText;


        /// <summary>
        /// Codes not listed below, including a missing one, fall back to "Internal Server Error".
        /// For example, "418" gets that title but still shows "418" as its text.
        /// </summary>
        public void OnGetAsync()
        {
            // 状态码页面转来时带 error_code；未带时视为服务器错误
            strMessage = strCode switch
            {
                "400" => "Bad Request",
                "401" => "Unauthorized",
                "403" => "Forbidden",
                "404" => "Not Found",
                "405" => "Method Not Allowed",
                "429" => "Too Many Requests",
                _ => "Internal Server Error"
            };
            // The English phrase is the lookup key, and IStringLocalizer returns the key itself
            // when no translation exists.
            strTitle = _stringLocalizer[strMessage];
            // A null or empty code is shown as "500", which matches the fallback title.
            strText = string.IsNullOrEmpty(strCode) ? "500" : strCode;
        }

    }
}
