using ZalvaDex.Base.B520.special;
using ZalvaDex.DDDTableFlow8.my1234567890123456789012345678901234567890123456789012345678901234567890g5093;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Text;

namespace ZalvaDex.Pages.mobile.web.flow.create;

/// <summary>
/// Only signed-in users reach the page that lists flows that can be started.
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

    public string strNav;

    public string strFlowList;

    /// <summary>
    /// Builds the flow list text in pieces. strFlowList is a separate field and is not filled from
    /// this builder here.
    /// </summary>
    public StringBuilder sbFlowList = new();

    public string strMessage;

    public void OnGet()
    {
    }
}
