/*
 * Backs the 403 error page: an empty GET handler under the "openEndpoints" rate-limiting policy,
 * with no authorization.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;

namespace ExpressOA.Pages.errors
{
    [EnableRateLimiting("openEndpoints")]
    public class error403Model : PageModel
    {
        public void OnGetAsync()
        {

        }
    }
}
