using ZalvaDex.Base.B520.special;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;
using ZalvaDex.Utils;

namespace ZalvaDex.Pages.io;

/// <summary>
/// Open to callers who are not signed in. Requests are counted under the shared "openEndpoints"
/// rate-limit policy.
/// </summary>
[EnableRateLimiting("openEndpoints")]
public class cssModel : PageModel
{
    /// <summary>
    /// Bound from "id" on GET as a raw string.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public string strId { get; set; }

    public string strHtmlText;
    private string _strCssText;

    public void OnGet()
    {
    }
}
