using System.Security.Claims;
using Brasator.FlowCore;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.init;

/// <summary>
/// Only signed-in users reach this page; signs the user out and returns to the sign-in page.
/// </summary>
[Authorize]
public class logoutModel : PageModel
{
    public async Task<IActionResult> OnGet()
    {
        LoginManager.Logout(User.FindFirstValue(ClaimTypes.NameIdentifier));
        await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
        HttpContext.Session.Clear();
        Response.Cookies.Delete("UserPrivFlow");
        return Redirect("/mobile/web/login");
    }
}
