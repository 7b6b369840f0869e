/*
 * Lists the runs the signed-in user has created or handled. On post, that same list is narrowed to
 * a single run id the user entered. DisplayCallback checks, run by run, whether the current user
 * can recall it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Brasator.FlowCore;

namespace ZalvaDex.Pages.mobile.web.flow.list;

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

    [BindProperty] public string strRunId { get; set; }

    private string _userId;

    /// <summary>
    /// 我经办过的工作（创建或经办）
    /// </summary>
    public void OnGet()
    {
        _userId = User.Identity.Name;
        dtbFlowRun = WorkflowCore.MyWork(0, 1, false, _userId);
        TotalItems = dtbFlowRun.Rows.Count;
    }

    /// <summary>
    /// 按工作编号查询（只在我经办过的工作中）
    /// </summary>
    public void OnPost()
    {
        // OnGet reloads the full list and sets _userId, so the filter below can only match runs
        // already in the user's own list.
        OnGet();
        isPost = true;
        // A blank or non-numeric entry leaves runId at 0, so the filter becomes run_id = 0.
        long.TryParse(strRunId?.Trim(), out long runId);
        DataView dvw = dtbFlowRun.DefaultView;
        dvw.RowFilter = "run_id = " + runId;
        dtbFlowRun = dvw.ToTable();
        TotalItems = dtbFlowRun.Rows.Count;
        if (TotalItems == 0)
            strMessage = "工作不存在或无权查看";
    }

    /// <summary>
    /// 该用户可以收回的工作为 true
    /// </summary>
    public bool DisplayCallback(long runId)
    {
        // _userId is null if OnGet has not run in this request, so the signed-in name is used
        // directly.
        return FlowRunDao.DisplayCallback(runId, _userId ?? User.Identity.Name);
    }
}
