/*
 * Rate-limited GET endpoint that returns WebApiFile.OfficeFile's result for the bound guid with
 * false as the last argument. That argument is the only difference from the office download page,
 * and neither page has an Authorize attribute.
 */
using ExpressOA.Base;
using ExpressOA.Code;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;

using System.ComponentModel.DataAnnotations;

namespace ExpressOA.Pages.webapi.v2.office
{
    [EnableRateLimiting("webAPI")]
    public class previewModel : PageModel
    {
        private readonly IStringLocalizer _localizer;
        public previewModel(IStringLocalizerFactory factory)
        {
            // Resources are resolved for previewModel through the injected factory.
            _localizer = factory.Create(typeof(previewModel));
        }
        /// <summary>
        /// Binds the guid on GET as well, because BindProperty otherwise binds only on POST.
        /// </summary>
        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strGuid { get; set; }
        string strTemp;
        public ActionResult OnGetAsync()
        {
            return WebApiFile.OfficeFile(this, _localizer, strGuid, false);
        }
    }
}
