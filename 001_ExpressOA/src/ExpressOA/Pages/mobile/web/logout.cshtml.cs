/*
 * Signs the user out. It deletes the token and cached login cookies and expires any remember
 * cookie. It then passes the NameIdentifier claim value to LoginManager.Logout, ends the cookie
 * authentication session and redirects to the mobile login page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;

namespace ExpressOA.Pages.mobile.web
{
    [Authorize]
    public class logoutModel : PageModel
    {
        public async Task OnGetAsync()
        {
            Response.Cookies.Delete("token");
            Response.Cookies.Delete("usercodecache");
            Response.Cookies.Delete("userpasscache");
            Response.Cookies.Delete("UserPrivFlow");

            CookieOptions option = new CookieOptions();

            if (Request.Cookies["remember"] != null)
            {
                // An expiry in the past makes the browser drop the cookie, so it is rewritten
                // empty with yesterday's date.
                option.Expires = DateTime.Now.AddDays(-1);
                Response.Cookies.Append("remember", "", option);
            }

            Brasator.FlowCore.LoginManager.Logout(User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value);
            await this.HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

            Response.Redirect("/mobile/web/login");
        }
    }
}
