using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

using ZalvaDex.Base;

namespace ZalvaDex.Pages.flow.monitor;

/// <summary>
/// Requires a signed-in user, and every POST must carry an antiforgery token, because finishing a
/// run changes workflow state.
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]
public class fixup_completeModel : PageModel
{
    #region "属性"
    private readonly IStringLocalizer<fixup_completeModel>? _stringLocalizer;
    #endregion
    #region "本地变量"
    private long _runId;
    public string strRunName;
    public DataView dvwPassed;
    #endregion

    public fixup_completeModel(IStringLocalizer<fixup_completeModel>? stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region "接受参数"
    /// <summary>
    /// Bound from "run_id" on both GET and POST, so the query-string value survives the postback;
    /// if it is missing or not numeric it stays 0.
    /// </summary>
    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId
    {
        get => _runId;
        set => _runId = value;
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

    public void OnPost()
    {
    }
}
