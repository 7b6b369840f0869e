/*
 * Lets a monitor hand the current step of a free-flow run from its host to one other person. Fill
 * checks rights and loads the passed steps and the current step id. OnPost picks the host row
 * among the current handlers, or the first handler when none is host, and checks that ToId names
 * exactly one person. It then calls the change for info.PrcsId and reports success by checking
 * whether that person now handles the step.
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
    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId
    {
        get => _runId;
        set => _runId = value;
    }

    [BindProperty]
    public string ToId
    {
        get => _toId;
        set => _toId = value;
    }
    #endregion

    public void OnGet()
    {
        Fill();
    }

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
        strCurrentPrcsId = info.PrcsId.ToString();
        return info;
    }

    /// <summary>
    /// 监控人把当前步骤（主办人，没有时第一位经办人的那部分）移交给 ToId（一位人员）
    /// </summary>
    public void OnPost()
    {
        WorkflowRunInfoMonitor info = Fill();
        if (!info.IsOp)
            return;
        // Rows with host_flag "1" sort first; FirstOrDefault gives null when nobody is handling
        // the run.
        DataRow drFrom = WorkflowCore.GetCurrentWorkByMonitor(User.Identity.Name, longRunId).Rows.Cast<DataRow>()
            .OrderByDescending(dr => Convert.ToString(dr["host_flag"]) == "1").FirstOrDefault();
        if (drFrom == null)
        {
            strMessage = "工作不在办理中";
            return;
        }
        // Spaces and outer commas are trimmed, so "8," becomes "8". A remaining comma means more
        // than one person and is rejected.
        string strTo = (ToId ?? "").Trim().Trim(',');
        if (strTo == "" || strTo.Contains(','))
        {
            strMessage = "请选择一位接手的人员";
            return;
        }
        // The step id here is info.PrcsId, not the handler row's prcs_id.
        WorkflowCore.RunProcessUserChangeByManager(longRunId, info.PrcsId, Convert.ToString(drFrom["user_id"]), strTo,
            User.IsInRole(ExpressOA.Common.SecurityAdmin.PrivAuth));
        // The message rests on the follow-up IsOp check, not on the change call.
        strMessage = WorkflowCore.IsOp(longRunId, info.PrcsId, strTo) ? "工作已移交" : "移交失败：人员不存在";
        dvwPassed = WorkflowCore.RunProcessFreePassed(longRunId).DefaultView;
    }
}
