/*
 * Lets a workflow monitor end a fixed-step run that is still being handled. OnGet and OnPost both
 * start with Fill, which loads the run through WorkflowRunInfoMonitor for the signed-in user. Fill
 * binds the passed steps only when that user may monitor the run; otherwise it sets just
 * strRunName and a message. OnPost then checks that the run still has current handlers, completes
 * the current step and reloads the passed steps, so the page shows the finished state.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

using ZalvaDex.Base;
using Brasator.FlowCore;
using System.Globalization;

namespace ZalvaDex.Pages.flow.monitor;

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
        Fill();
    }

    /// <summary>
    /// 工作与经过的步骤；不能监控时只有信息
    /// </summary>
    private WorkflowRunInfoMonitor Fill()
    {
        // User.Identity.Name is passed as the user id for the monitor check. IsOp, RunName, PrcsId
        // and strError all come from this one object.
        WorkflowRunInfoMonitor info = new WorkflowRunInfoMonitor(longRunId, User.Identity.Name);
        strRunName = info.RunName;
        if (!info.IsOp)
        {
            // A blank strError falls back to a generic no-permission message.
            strMessage = string.IsNullOrEmpty(info.strError) ? "无监控此工作的权限！" : info.strError;
            return info;
        }
        dvwPassed = WorkflowCore.RunProcessFixupPassed(longRunId, CultureInfo.CurrentUICulture.Name).DefaultView;
        return info;
    }

    /// <summary>
    /// 监控人结束办理中的工作
    /// </summary>
    public void OnPost()
    {
        WorkflowRunInfoMonitor info = Fill();
        if (!info.IsOp)
            return;
        // No rows from GetCurrentWorkByMonitor means nobody is handling the run any more, so there
        // is nothing to end.
        if (WorkflowCore.GetCurrentWorkByMonitor(User.Identity.Name, longRunId).Rows.Count == 0)
        {
            strMessage = "工作不在办理中";
            return;
        }
        WorkflowCore.RunProcessFixedStepsCompleteByManager(longRunId, info.PrcsId, User.Identity.Name);
        strMessage = "工作已结束";
        // Reloaded after completion because the view Fill bound earlier still shows the state
        // before the step was closed.
        dvwPassed = WorkflowCore.RunProcessFixupPassed(longRunId, CultureInfo.CurrentUICulture.Name).DefaultView;
    }
}
