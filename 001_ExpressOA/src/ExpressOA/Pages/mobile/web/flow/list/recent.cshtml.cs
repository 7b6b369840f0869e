using ZalvaDex.Base.B520.special;
using ZalvaDex.Base.TableAndClass.tableClass;
using ZalvaDex.Base.TableAndClass.tableComponent;
using ZalvaDex.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ZalvaDex.Pages.mobile.web.flow.list;

/// <summary>
/// Only signed-in users reach this page. There is no antiforgery filter because it serves GET only.
/// </summary>
[Authorize]
public class recentModel : PageModel
{
    private readonly IStringLocalizer<recentModel> _stringLocalizer;

    public recentModel(IStringLocalizer<recentModel> stringLocalizer)

    {
        _stringLocalizer = stringLocalizer;
    }

    public long TotalItems;

    public DataTable dtbFlowRun;

    public string strMenu;

    public string strPrintIcons;

    public string strMessage;

    /// <summary>
    /// Bound from "id" on GET, and kept as a string so a missing or non-numeric value does not fail
    /// binding.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public string strId { get; set; }

    private string _userId;

    /// <summary>
    /// Bound only on POST, so it stays null during OnGet.
    /// </summary>
    [BindProperty] public List<SelectListItem> listIdOptions { get; set; }

    private List<SelectListItem> _idOptions;

    public void OnGet()
    {
    }

    public string DisplayNowPrcsName(long runId)
    {
        return "";
    }

    /// <summary>
    /// Returns true for every run id.
    /// </summary>
    public bool DisplayCallback(long runId)
    {
        return true;
    }

    /// <summary>
    /// Returns an empty string whatever the owner or status is.
    /// </summary>
    public string DisplayDeleteWork(long runId, string beginUser, int status)
    {
        return "";
    }
}
