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
    /// Draws a new random code as a PNG and keeps the code in the session for the sign-in check.
    /// </summary>
    public FileResult OnGetAsync()
    {
        const string chars = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";
        string strCode = new string(Enumerable.Range(0, 4).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
        HttpContext.Session.SetString("CaptchaCode", strCode);
        return File(new Brasator.FlowCore.CaptchaGenerator().GenerateImageAsByteArray(strCode), "image/png");
    }
}
