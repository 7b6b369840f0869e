/*
 * Mobile delete page that reuses the desktop flow list deleteModel. Unlike its siblings it works
 * on POST: OnPost passes this page, a desktop model built with a null argument and a lambda that
 * calls that model's OnPost to MobileFlowPage.Run. The run_id value binds to longRunId.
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
public class deleteModel : PageModel
{
    private readonly IStringLocalizer<deleteModel> _stringLocalizer;
    public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId { get; set; }

    long longUserId;
    string strUserName;
    public string strMenu;

    public string strMessage { get; set; }

    public void OnPost()
    {
        // 与桌面页面相同的办理
        ExpressOA.Code.MobileFlowPage.Run(this, new global::ExpressOA.Pages.flow.list.deleteModel(null), page => page.OnPost());
    }
}
