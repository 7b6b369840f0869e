using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Collections.Generic;
using System.Data;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.Rendering;

using ZalvaDex.Base;
using static ZalvaDex.Base.cm_publicFun;
using static ZalvaDex.Base.cm_useroperate;
using static ZalvaDex.Base.data_operate;

namespace ZalvaDex.Pages.flow.monitor;

/// <summary>
/// Signed-in users only; the antiforgery check guards the POST that hands the current step to
/// another person.
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]
public class fixup_entrustModel : PageModel
{
    #region "属性"
    private readonly IStringLocalizer<fixup_entrustModel>? _stringLocalizer;
    #endregion
    #region "本地变量"
    private long _runId;
    private List<SelectListItem> _toUserIdList;
    private string _toUserId;
    public string strRunName;
    public DataView dvwPassed;
    public string strLitUser;
    public string strCurrentPrcsId;
    public string strCurrentPrcsName;
    public bool isbtnSubmitVisible;
    public string strMessage;
    #endregion
    public fixup_entrustModel(IStringLocalizer<fixup_entrustModel>? stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region "接受参数"
    /// <summary>
    /// SupportsGet lets "run_id" come from the query string on the first GET, not only from the
    /// posted form.
    /// </summary>
    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId
    {
        get => _runId;
        set => _runId = value;
    }

    /// <summary>
    /// Plain BindProperty binds on POST only, so on GET this list and strToUserId stay null until a
    /// form is posted.
    /// </summary>
    [BindProperty]
    public List<SelectListItem> listToUserId
    {
        get => _toUserIdList;
        set => _toUserIdList = value;
    }

    [BindProperty]
    public string strToUserId
    {
        get => _toUserId;
        set => _toUserId = value;
    }
    #endregion

    public void OnGet()
    {
    }

    public void OnPost()
    {
    }
}
