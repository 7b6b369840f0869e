using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

using ZalvaDex.Base;
using static ZalvaDex.Base.data_operate;

namespace ZalvaDex.Pages.flow.monitor;

/// <summary>
/// Signed-in users only; the antiforgery check guards the POST that hands a free-form step to
/// someone else.
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]
public class free_entrustModel : PageModel
{
    #region "属性"
    private readonly IStringLocalizer<free_entrustModel>? _stringLocalizer;
    #endregion
    #region "本地变量"
    private long _runId;

    private string _toId;
    public string strRunName;
    public DataView dvwPassed;
    public string strCurrentPrcsId;
    public string strMessage;
    #endregion

    public free_entrustModel(IStringLocalizer<free_entrustModel>? stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region "接受参数"
    /// <summary>
    /// Binds on GET and POST, so the run id is known before the form is ever submitted.
    /// </summary>
    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId
    {
        get => _runId;
        set => _runId = value;
    }

    /// <summary>
    /// Bound only from the posted form, so this is null on GET.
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
