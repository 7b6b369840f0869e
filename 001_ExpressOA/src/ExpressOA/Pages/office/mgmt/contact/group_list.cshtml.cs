using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.office.mgmt.contact;
/// <summary>
/// Lists contact groups to any signed-in user.
/// </summary>
[Authorize]
public class group_listModel : PageModel
{
    public void OnGet()
    {
       
    }
}
