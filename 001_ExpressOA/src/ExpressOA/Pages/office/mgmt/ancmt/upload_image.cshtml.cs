using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    /// <summary>
    /// Antiforgery is turned off, so a post with no token is still accepted.
    /// </summary>
    [Authorize]
    [IgnoreAntiforgeryToken]
    [RequestSizeLimit(20971520)]
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
    public class upload_imageModel : PageModel
    {
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
        }

        /// <summary>
        /// The parameter name must match the form field "upload" for model binding to fill it.
        /// </summary>
        public ActionResult OnPost(IFormFile upload)
        {
            return null!;
        }
    }
}
