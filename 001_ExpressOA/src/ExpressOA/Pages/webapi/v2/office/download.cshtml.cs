/*
 * Rate-limited GET endpoint for office files that returns the ActionResult built by
 * WebApiFile.OfficeFile for the bound guid, passing true as the last argument. Unlike the flowfile
 * pages, this class carries no Authorize attribute.
 */
using ExpressOA.Base;
using ExpressOA.Code;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;

using System.ComponentModel.DataAnnotations;

namespace ExpressOA.Pages.webapi.v2.office
{
    [EnableRateLimiting("webAPI")]
    public class downloadModel : PageModel
    {
        private readonly IStringLocalizer _localizer;
        public downloadModel(IStringLocalizerFactory factory)
        {
            // Creates the localizer for this class so that OfficeFile receives downloadModel's
            // resources.
            _localizer = factory.Create(typeof(downloadModel));
        }
        /// <summary>
        /// SupportsGet is required for the guid to bind on GET.
        /// </summary>
        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strGuid { get; set; }
        string strTemp;
        public ActionResult OnGetAsync()
        {
            return WebApiFile.OfficeFile(this, _localizer, strGuid, true);
        }
    }
}
