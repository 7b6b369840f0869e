/*
 * Page model for the 404 error page. Its GET handler does nothing, and requests fall under the
 * "openEndpoints" rate-limiting policy.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.RateLimiting;

namespace ExpressOA.Pages.errors
{
    [EnableRateLimiting("openEndpoints")]
    public class error404Model : PageModel
    {
        public void OnGetAsync()
        {
        }
    }
}
