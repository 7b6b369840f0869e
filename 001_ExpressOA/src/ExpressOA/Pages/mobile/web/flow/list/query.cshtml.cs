using ZalvaDex.Base.B520.special;
using ZalvaDex.Base.TableAndClass.tableClass;
using ZalvaDex.Base.TableAndClass.tableComponent;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ZalvaDex.Pages.mobile.web.flow.list;

/// <summary>
/// Only signed-in users reach this page, and OnPost needs a valid antiforgery token or the request
/// is rejected before the handler runs.
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]
public class queryModel : PageModel
{
    private readonly IStringLocalizer<queryModel> _stringLocalizer;

    public queryModel(IStringLocalizer<queryModel> stringLocalizer)

    {
        _stringLocalizer = stringLocalizer;
    }

    public long TotalItems;

    public DataTable dtbFlowRun;

    public string strMenu;

    public bool isPost;

    public string strPrintIcons;

    public string strMessage;

    /// <summary>
    /// Bound from the posted form only, never from the query string.
    /// </summary>
    [BindProperty] public string strRunId { get; set; }

    private string _userId;

    public void OnGet()
    {
        ;
    }

    public void OnPost()
    {
        ;
    }

    /// <summary>
    /// Returns true for every run id.
    /// </summary>
    public bool DisplayCallback(long runId)
    {
        return true;
    }
}
