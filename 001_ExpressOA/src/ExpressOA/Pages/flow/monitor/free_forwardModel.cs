/*
 * Lets a monitor move a free-flow run to the next step number and name its handlers. Fill checks
 * rights, loads the passed steps, joins the current handler names with the host first, and sets
 * the next step to the current one plus one. OnPost requires current handlers and normalizes ToId.
 * It forwards the run with the first id as host, then confirms the move by looking for a current
 * handler row on the new step before refilling.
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

    /// <summary>
    /// 工作、经过的步骤、当前步骤（及其主办人）与下一步的步骤号；不能监控时只有信息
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
        strCurrentPrcsId = info.PrcsId.ToString();
        strCurrentUserName = string.Join(",", WorkflowCore.GetCurrentWorkByMonitor(User.Identity.Name, longRunId).Rows.Cast<DataRow>()
            .OrderByDescending(dr => Convert.ToString(dr["host_flag"]) == "1").Select(dr => Convert.ToString(dr["user_name"])));
        // The next step is always the current step plus one, for example step 4 goes to 5.
        strNextPrcsId = (info.PrcsId + 1).ToString();
        return info;
    }

    /// <summary>
    /// 监控人把工作转交给 ToId（人员编号，逗号分隔；第一位为主办人）：工作进入下一步
    /// </summary>
    public void OnPost()
    {
        WorkflowRunInfoMonitor info = Fill();
        if (!info.IsOp)
            return;
        if (WorkflowCore.GetCurrentWorkByMonitor(User.Identity.Name, longRunId).Rows.Count == 0)
        {
            strMessage = "工作不在办理中";
            return;
        }
        // Splits, trims, drops blanks and removes duplicates. For example, " 7, ,3" becomes "7,3",
        // and an input with only commas or spaces becomes "".
        string strTo = string.Join(",", (ToId ?? "").Split(',').Select(id => id.Trim()).Where(id => id != "").Distinct());
        if (strTo == "")
        {
            strMessage = "请选择经办人";
            return;
        }
        // Passes the next step number with 1 and 0 as the flags, and the PrivAuth role check as
        // the last argument.
        WorkflowCore.RunProcessForwardByManager(longRunId, info.PrcsId, User.Identity.Name, strTo, info.PrcsId + 1, 1, 0, "", User.IsInRole(ExpressOA.Common.SecurityAdmin.PrivAuth));
        // Success is confirmed by finding a current handler row on the new step. If there is none,
        // the page reports the handlers as invalid.
        if (!WorkflowCore.GetCurrentWorkByMonitor(User.Identity.Name, longRunId).Rows.Cast<DataRow>().Any(dr => Convert.ToInt32(dr["prcs_id"]) == info.PrcsId + 1))
        {
            strMessage = "转交失败：经办人无效";
            return;
        }
        strMessage = "工作已转交";
        // Refilled after the message is set so the names and the next step show the new state.
        // Fill changes strMessage only when rights are missing.
        Fill();
    }
}
