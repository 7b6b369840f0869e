using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Text;

namespace ZalvaDex.Pages.mobile.web.flow.list;

/// <summary>
/// Only signed-in users reach this list page.
/// </summary>
[Authorize]
public class indexModel : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer;

    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    public string strMenu;

    public string strCreateWork;
    public string strTotalItems;

    public string strListText;

    public StringBuilder sbListText = new();

    public string strMessage;

    public void OnGet()
    {
    }

    /// <summary>
    /// Returns an empty string for every link passed in.
    /// </summary>
    public string appLink(string strLink)
    {
        return "";
    }
}
