/*
 * Binds the id query value to strSignId. Its OnGet does no work, so nothing else is set on the
 * model.
 */
#pragma warning disable CA1806
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Common;
using ExpressOA.Module;

namespace ExpressOA.Pages.mobile.web.flow.list;

[Authorize]
public class esign_buttonsModel : PageModel
{
    [BindProperty(Name = "id", SupportsGet = true)]
    public string strSignId { get; set; }

    string strSignHtml;
    public void OnGet()
    {
    }
}
