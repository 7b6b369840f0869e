using ExpressOA.Base;
using ExpressOA.Code;
using ExpressOA.Helper;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Html;

using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;


namespace ExpressOA.Pages.system.user
{
    /// <summary>
    /// Only signed-in users reach these account statistics, and any other request is challenged.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class countModel : PageModel
    {
        /// <summary>
        /// Public fields so the Razor view can read the counts that are prepared for display.
        /// </summary>
        public string strNumberTotal;
        public string strNumberDisabled;
        public string strNumberLeave;
        public string strNullPassword;
        public string strSM3NullPassword;
        public string strEmptyPassword;
        public int listWidth;
        public void OnGet()
        {
        }
    }
}
