/*
 * Authorized GET endpoint, rate-limited under "webAPI", for flow files. It passes the bound guid
 * and a localizer for this page to WebApiFile.FlowFile and returns the ActionResult it builds. It
 * passes true as the last argument, where the flowfile preview page passes false.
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
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;

using System.ComponentModel.DataAnnotations;

namespace ExpressOA.Pages.webapi.v2.flowfile
{
    [Authorize]
    [EnableRateLimiting("webAPI")]
    public class downloadModel : PageModel
    {
        private readonly IStringLocalizer _localizer;
        public downloadModel(IStringLocalizerFactory factory)
        {
            // The localizer comes from the factory for this class type, so resource lookups use
            // downloadModel's resources.
            _localizer = factory.Create(typeof(downloadModel));
        }
        /// <summary>
        /// SupportsGet is needed because BindProperty binds only on POST by default.
        /// </summary>
        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strGuid { get; set; }
        string strTemp;
        public ActionResult OnGetAsync()
        {
            return WebApiFile.FlowFile(this, _localizer, strGuid, true);
        }
    }
}
