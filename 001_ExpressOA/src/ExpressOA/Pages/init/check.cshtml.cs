using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.init;

/// <summary>
/// Requires an authenticated user before any handler runs.
/// </summary>
[Authorize]
public class checkModel : PageModel
{
    public void OnGet()
    {
    }

    /// <summary>
    /// Handles POST with handler "Date"; the body returns null rather than an ActionResult.
    /// </summary>
    public ActionResult OnPostDate()
    {
        return null;
    }

    public ActionResult OnPostEmail()
    {
        return null;
    }
}
