using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

using static ZalvaDex.Base.cm_publicFun;
using static ZalvaDex.Base.cm_useroperate;
using static ZalvaDex.Base.data_operate;
using ZalvaDex.Base;

namespace ZalvaDex.Pages.flow.monitor;

/// <summary>
/// Signed-in users only; the antiforgery check covers the POST that forwards a free-form run.
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]
public class free_forwardModel : PageModel
{
    #region "属性"
    private readonly IStringLocalizer<free_forwardModel>? _stringLocalizer;
    #endregion
    #region "本地变量"
    private long _runId;

    private string _toId;
    public string strRunName;
    public DataView dvwPassed;
    public string strCurrentPrcsId;
    public string strCurrentUserName;
    public string strNextPrcsId;
    public string strMessage;
    #endregion

    public free_forwardModel(IStringLocalizer<free_forwardModel>? stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region "接受参数"
    /// <summary>
    /// SupportsGet makes "run_id" available from the query string on the first request as well as
    /// on postback.
    /// </summary>
    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId
    {
        get => _runId;
        set => _runId = value;
    }

    /// <summary>
    /// Binds only on POST; on GET this stays null until the form is submitted.
    /// </summary>
    [BindProperty]
    public string ToId
    {
        get => _toId;
        set => _toId = value;
    }
    #endregion

    public void OnGet()
    {
    }

    public void OnPost()
    {
    }
}
