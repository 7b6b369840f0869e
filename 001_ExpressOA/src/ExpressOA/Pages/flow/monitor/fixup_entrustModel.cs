/*
 * Lets a workflow monitor hand the current step of a fixed-step run from its main handler to one
 * other person. Fill checks monitor rights and loads the passed steps. It lists the current
 * handlers with the host (host_flag "1") first and builds the choice list of people the current
 * step allows, marking strToUserId as selected so that a posted choice survives a redisplay. It
 * returns the first current handler row, or null when the user can't monitor the run or nobody is
 * handling it. OnPost uses that row as the person to replace, calls the change, checks that the
 * new person now handles the step, and then refills.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Collections.Generic;
using System.Data;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.Rendering;

using ZalvaDex.Base;
using Brasator.FlowCore;
using System.Globalization;

namespace ZalvaDex.Pages.flow.monitor;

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
    [BindProperty(Name = "run_id", SupportsGet = true)]
    public long longRunId
    {
        get => _runId;
        set => _runId = value;
    }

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
        Fill();
    }

    /// <summary>
    /// 工作、经过的步骤、当前步骤及其经办人（主办人在前），与该步骤可选的人员；不能监控时只有信息
    /// </summary>
    private DataRow Fill()
    {
        WorkflowRunInfoMonitor info = new WorkflowRunInfoMonitor(longRunId, User.Identity.Name);
        strRunName = info.RunName;
        if (!info.IsOp)
        {
            strMessage = string.IsNullOrEmpty(info.strError) ? "无监控此工作的权限！" : info.strError;
            return null;
        }
        dvwPassed = WorkflowCore.RunProcessFixupPassed(longRunId, CultureInfo.CurrentUICulture.Name).DefaultView;
        // OrderByDescending on a bool puts true first, and LINQ ordering is stable, so the host
        // row leads and the other handlers keep their query order. For example, rows A(0), B(1),
        // C(0) become B, A, C.
        List<DataRow> listCurrent = WorkflowCore.GetCurrentWorkByMonitor(User.Identity.Name, longRunId).Rows.Cast<DataRow>()
            .OrderByDescending(dr => Convert.ToString(dr["host_flag"]) == "1").ToList();
        // The submit button is shown only while at least one current handler exists.
        isbtnSubmitVisible = listCurrent.Count > 0;
        if (!isbtnSubmitVisible)
        {
            strMessage = "工作不在办理中";
            return null;
        }
        strCurrentPrcsId = info.PrcsId.ToString();
        strCurrentPrcsName = info.PrcsName;
        strLitUser = string.Join(",", listCurrent.Select(dr => Convert.ToString(dr["user_name"])));
        // Each option shows "user_name (dept_name)" and carries user_id as its value.
        listToUserId = WorkflowCore.RunProcessByUser(longRunId, info.PrcsId).Rows.Cast<DataRow>()
            .Select(dr => new SelectListItem(dr["user_name"] + " (" + dr["dept_name"] + ")", Convert.ToString(dr["user_id"]), Convert.ToString(dr["user_id"]) == strToUserId)).ToList();
        // Because the host was sorted first, this is the host row, or the first handler when no
        // row has host_flag 1.
        return listCurrent[0];
    }

    /// <summary>
    /// 监控人把当前步骤（主办人，没有时第一位经办人的那部分）移交给 strToUserId（一位人员）
    /// </summary>
    public void OnPost()
    {
        DataRow drFrom = Fill();
        if (drFrom == null)
            return;
        // Trimming spaces and then the outer commas turns input such as " 12," into "12". Anything
        // that still contains a comma names more than one person and is rejected.
        string strTo = (strToUserId ?? "").Trim().Trim(',');
        if (strTo == "" || strTo.Contains(','))
        {
            strMessage = "请选择一位接手的人员";
            return;
        }
        // The step id comes from the handler row rather than from info.PrcsId, so the change
        // targets the step that row belongs to.
        int intPrcsId = Convert.ToInt32(drFrom["prcs_id"]);
        // The last argument tells the change call whether the signed-in user holds the PrivAuth
        // role.
        WorkflowCore.RunProcessUserChangeByManager(longRunId, intPrcsId, Convert.ToString(drFrom["user_id"]), strTo, User.IsInRole(ExpressOA.Common.SecurityAdmin.PrivAuth));
        // Success is judged afterwards by asking whether strTo now handles that step. If not, the
        // page reports that the person does not exist.
        if (!WorkflowCore.IsOp(longRunId, intPrcsId, strTo))
        {
            strMessage = "移交失败：人员不存在";
            return;
        }
        // Refilled so the handler names and the choice list show the new handler.
        Fill();
        strMessage = "工作已移交";
    }
}
