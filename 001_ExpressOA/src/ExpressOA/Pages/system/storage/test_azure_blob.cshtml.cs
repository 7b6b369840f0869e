using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.system.storage
{
    [Authorize]
    public class test_azure_blobModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
