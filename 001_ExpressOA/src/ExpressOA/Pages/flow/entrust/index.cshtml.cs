using System.Data;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ExpressOA.Pages.flow.entrust
{
    /// <summary>
    /// Handlers on this page run only for a signed-in user whose request carries a valid
    /// anti-forgery token.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class indexModel : PageModel
    {
        /// <summary>
        /// Strings resolve against this namespace's indexModel, separate from the create page's
        /// class of the same name.
        /// </summary>
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public DataTable dtbFrom;
        public DataTable dtbTo;
        public string strMessage;
        public string strFrom;
        public string strTo;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
        }

        public string GetUserNames(string userIds)
        {
            return null;
        }
    }
}
