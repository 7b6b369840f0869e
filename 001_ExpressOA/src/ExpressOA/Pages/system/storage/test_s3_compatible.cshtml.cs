using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.system.storage
{
    [Authorize]
    public class test_s3_compatibleModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
