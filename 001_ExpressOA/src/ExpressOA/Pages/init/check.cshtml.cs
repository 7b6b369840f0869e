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
    /// Handles POST with handler "Date": answers the server time as text (yyyy-MM-dd HH:mm:ss).
    /// </summary>
    public ActionResult OnPostDate()
    {
        return Content(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
    }

    /// <summary>
    /// Handles POST with handler "Email": answers the signed-in user's unread-mail count as text.
    /// </summary>
    public ActionResult OnPostEmail()
    {
        return Content(new Brasator.FlowCore.Office.EmailService().GetTotalNewMail(long.Parse(User.Identity.Name)).ToString());
    }
}
