using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;

namespace ZalvaDex.Pages.io;

/// <summary>
/// Anyone can call this, with no sign-in, so the "openEndpoints" rate-limit policy is the only
/// throttle.
/// </summary>
[EnableRateLimiting("openEndpoints")]
public class captchaModel : PageModel
{
    /// <summary>
    /// Returns null.
    /// </summary>
    public FileResult OnGetAsync()
    {
        return null;
    }
}
