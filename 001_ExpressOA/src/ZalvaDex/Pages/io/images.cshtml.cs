using ZalvaDex.Base.B520.special;
using ZalvaDex.Base.B520.tableActions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Localization;
using ZalvaDex.Utils;

namespace ZalvaDex.Pages.io;

/// <summary>
/// Shares the "openEndpoints" limiter with the captcha and css pages, so heavy image traffic uses
/// up the same allowance.
/// </summary>
[EnableRateLimiting("openEndpoints")]
public class imagesModel : PageModel
{
    [BindProperty(Name = "id", SupportsGet = true)]
    public string strId { get; set; }

    private string _strImagePath;

    /// <summary>
    /// Returns an empty ContentResult with no body.
    /// </summary>
    public ActionResult OnGet()
    {
        return new ContentResult();
    }
}
