using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.init;

/// <summary>
/// Only signed-in users reach this page; the GET handler is empty.
/// </summary>
[Authorize]
public class logoutModel : PageModel
{
    public void OnGet()
    {
    }
}
