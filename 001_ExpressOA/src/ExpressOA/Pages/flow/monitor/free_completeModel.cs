/*
 * Lets a monitor end a free-flow run that is still being handled. Fill checks monitor rights and
 * loads the free-flow passed steps. OnPost then requires at least one current handler, completes
 * the current step through the free-flow completion call, and reloads the passed steps. It follows
 * the same path as the fixed-step completion page but uses the free-flow queries.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

using ZalvaDex.Base;
using Brasator.FlowCore;

namespace ZalvaDex.Pages.flow.monitor;

[Authorize]
[ValidateAntiForgeryToken]
public class free_completeModel : PageModel
{
    #region "属性"
    private readonly IStringLocalizer<free_completeModel>? _stringLocalizer;
    #endregion
    #region "本地变量"
    private long _runId;
    public string strRunName;
    public DataView dvwPassed;
    public string strMessage;
    #endregion

    public free_completeModel(IStringLocalizer<free_completeModel>? stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    #region "接受参数"
    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId
    {
        get => _runId;
        set => _runId = value;
    }
    #endregion

    public void OnGet()
    {
        Fill();
    }

    /// <summary>
    /// Returns info even when the user can't monitor the run, so callers must check IsOp. In that
    /// case dvwPassed is not set.
    /// </summary>
    private WorkflowRunInfoMonitor Fill()
    {
        WorkflowRunInfoMonitor info = new WorkflowRunInfoMonitor(longRunId, User.Identity.Name);
        strRunName = info.RunName;
        if (!info.IsOp)
        {
            strMessage = string.IsNullOrEmpty(info.strError) ? "无监控此工作的权限！" : info.strError;
            return info;
        }
        dvwPassed = WorkflowCore.RunProcessFreePassed(longRunId).DefaultView;
        return info;
    }

    /// <summary>
    /// 监控人结束办理中的自由流程工作
    /// </summary>
    public void OnPost()
    {
        WorkflowRunInfoMonitor info = Fill();
        if (!info.IsOp)
            return;
        // An empty current-work list means the run is no longer being handled, so there is nothing
        // to end.
        if (WorkflowCore.GetCurrentWorkByMonitor(User.Identity.Name, longRunId).Rows.Count == 0)
        {
            strMessage = "工作不在办理中";
            return;
        }
        WorkflowCore.RunProcessFreeStepsCompleteByManager(longRunId, info.PrcsId, User.Identity.Name);
        strMessage = "工作已结束";
        // Reloaded so the view shows the step just closed.
        dvwPassed = WorkflowCore.RunProcessFreePassed(longRunId).DefaultView;
    }
}
