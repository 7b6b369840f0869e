/*
 * Authorized GET endpoint, rate-limited under "webAPI", that returns whatever WebApiFile.FlowFile
 * produces for the bound guid. It is identical to the flowfile download page except that it passes
 * false instead of true as the last argument.
 */
using ExpressOA.Base;
using ExpressOA.Code;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;

using System.ComponentModel.DataAnnotations;

namespace ExpressOA.Pages.webapi.v2.flowfile
{
    [Authorize]
    [EnableRateLimiting("webAPI")]
    public class previewModel : PageModel
    {
        private readonly IStringLocalizer _localizer;
        public previewModel(IStringLocalizerFactory factory)
        {
            // Resources are looked up for previewModel, not the download page, even though both
            // call the same helper.
            _localizer = factory.Create(typeof(previewModel));
        }
        /// <summary>
        /// SupportsGet lets the guid bind from the query or route on GET requests.
        /// </summary>
        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strGuid { get; set; }
        string strTemp;
        public ActionResult OnGetAsync()
        {
            return WebApiFile.FlowFile(this, _localizer, strGuid, false);
        }
    }
}
