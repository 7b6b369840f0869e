using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;

namespace ExpressOA.Pages.office.mgmt.contact;
/// <summary>
/// Signed-in users only.
/// </summary>
[Authorize]
public class contact_listModel : PageModel
{
    /// <summary>
    /// Bound from "group_id" on GET; when it is absent it stays 0.
    /// </summary>
    [BindProperty(Name = "group_id", SupportsGet = true)]
    public int intGroupId { get; set; }
    private int _intGroupId;
    public void OnGet()
    {

    }
}
