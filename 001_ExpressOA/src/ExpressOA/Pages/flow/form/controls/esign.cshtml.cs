/*
 * Requires a signed-in user and serves the page with an empty GET handler that sets no data.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.flow.form.controls
{
    [Authorize]
    public class esignModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
