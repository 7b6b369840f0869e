/*
 * Page model for the storage trash page; its GET handler does nothing, so the view renders with
 * strMessage empty.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.storage
{
    [Authorize]
    public class trashModel : PageModel
    {
        private readonly IStringLocalizer<trashModel> _stringLocalizer;

        public trashModel(IStringLocalizer<trashModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        public string strMessage = "";

        public void OnGet()
        {
        }
    }
}
