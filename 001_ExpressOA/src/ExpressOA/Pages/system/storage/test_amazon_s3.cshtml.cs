using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.system.storage
{
    [Authorize]
    public class test_amazon_s3Model : PageModel
    {
        public void OnGet()
        {
        }
    }
}
