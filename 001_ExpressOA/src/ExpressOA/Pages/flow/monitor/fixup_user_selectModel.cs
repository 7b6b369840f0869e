using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

using ZalvaDex.Base;

namespace ZalvaDex.Pages.flow.monitor;

/// <summary>
/// Signed-in users only; it has no antiforgery attribute and only a GET handler, so it only reads
/// and displays data.
/// </summary>
[Authorize]
public class fixup_user_selectModel : PageModel
{
    #region "属性"
    private readonly IStringLocalizer<fixup_user_selectModel>? _stringLocalizer;
    #endregion
    #region "本地变量"
    private long _runId;
    private int _prcsTo;
    public DataView dvwDept;
    public DataView dvwUser;
    public int intCurrentDeptId;
    public string strUserList;
    public string strTitle;
    #endregion

    public fixup_user_selectModel(IStringLocalizer<fixup_user_selectModel>? stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region "接受参数"
    /// <summary>
    /// Read from the query string because this page has no POST handler to carry the value.
    /// </summary>
    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId
    {
        get => _runId;
        set => _runId = value;
    }

    /// <summary>
    /// Bound as an int, unlike strPrcsTo on the forward page, so a non-numeric "prcs_to" leaves
    /// this at 0 and records a model-state error.
    /// </summary>
    [BindProperty(Name = "prcs_to", SupportsGet = true)]
    public int intPrcsTo
    {
        get => _prcsTo;
        set => _prcsTo = value;
    }
    #endregion

    private string _message;
    public string strMessage
    {
        get => _message;
        set => _message = value;
    }

    public void OnGet()
    {
    }
}
