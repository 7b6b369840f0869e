/*
 * Lets a workflow monitor move a fixed-step run from its current step to a chosen next step, or
 * end it, picking a host and handlers for the new step. Fill checks monitor rights and that
 * someone is still handling the run, clearing info.IsOp when nobody is. It then asks
 * FixupForwardStep for the reachable steps, with prcs_to as the preselected one, and for that
 * step's user rules, host choices and default host. OnGet keeps a posted host or falls back to
 * that default, and marks the matching option. OnPost checks the posted step against the list Fill
 * has just built. It then either ends the run or forwards it to the recipients FixupForwardStep
 * resolves, and sends the chosen notices.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Collections.Generic;
using System.Data;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;

using ZalvaDex.Base;
using Brasator.FlowCore;
using ExpressOA.Data;
using ExpressOA.Code;
using System.Globalization;

namespace ZalvaDex.Pages.flow.monitor;

[Authorize]
[ValidateAntiForgeryToken]
public class fixup_forwardModel : PageModel
{
    #region "属性"
    private readonly IStringLocalizer<fixup_forwardModel>? _stringLocalizer;
    #endregion
    #region "本地变量"
    private long _runId;

    /// <summary>
    /// Raw prcs_to from the query string, used only to preselect a step when Fill builds the step
    /// list.
    /// </summary>
    private string _prcsTo;

    /// <summary>
    /// The step the form actually submits; OnPost accepts it only if it matches a value in
    /// listFlowPrcs.
    /// </summary>
    private string _realPrcsTo;


    /// <summary>
    /// The step preselected by FixupForwardStep.NextSteps. A value of 0 is the end option: it hides
    /// the user selectors and labels the button as ending the work.
    /// </summary>
    public int intPrcsTo;
    /// <summary>
    /// These rule values are copied from FixupForwardStep only when the preselected step is not 0.
    /// </summary>
    public int intUserFilter;
    public int intAutoType;
    public int intUserLock;
    public bool isTopDefault;

    public DataView dvwPassed;
    public string strCurrentPrcsId;
    public string strCurrentPrcsName;
    public string strCurrentUserName;
    public string strSelectFlowPrcs;
    public string strPrcsMessage;

    private List<SelectListItem> _flowPrcsList;

    private bool _firstGetDoIt;
    private string _toUserId;
    private string _hostUserId;

    private List<SelectListItem> _hostUserIdList;
    private string _prcsUserId;
    private string _prcsUserName;

    private bool _notification;

    private bool _workflowNoticeCreateUser;

    private bool _workflowNoticeAllUser;

    public string strRunName;
    public string strUserPrompt;
    public bool isUserVisible;
    public bool isNotificationVisible;
    public string strLitButton;
    public string strScript;

    private string _message;
    #endregion

    public fixup_forwardModel(IStringLocalizer<fixup_forwardModel>? stringLocalizer)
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

    [BindProperty(Name = "prcs_to", SupportsGet = true)]
    public string strPrcsTo
    {
        get => _prcsTo;
        set => _prcsTo = value;
    }

    [BindProperty]
    public string strRealPrcsTo
    {
        get => _realPrcsTo;
        set => _realPrcsTo = value;
    }

    [BindProperty]
    public List<SelectListItem> listFlowPrcs
    {
        get => _flowPrcsList;
        set => _flowPrcsList = value;
    }

    [BindProperty]
    public bool isFirstGetDoIt
    {
        get => _firstGetDoIt;
        set => _firstGetDoIt = value;
    }

    [BindProperty]
    public string strToUserId
    {
        get => _toUserId;
        set => _toUserId = value;
    }

    [BindProperty]
    public string strHostUserId
    {
        get => _hostUserId;
        set => _hostUserId = value;
    }

    [BindProperty]
    public List<SelectListItem> listHostUserId
    {
        get => _hostUserIdList;
        set => _hostUserIdList = value;
    }

    [BindProperty]
    public string strPrcsUserId
    {
        get => _prcsUserId;
        set => _prcsUserId = value;
    }

    [BindProperty]
    public string strPrcsUserName
    {
        get => _prcsUserName;
        set => _prcsUserName = value;
    }

    [BindProperty]
    public bool isNotification
    {
        get => _notification;
        set => _notification = value;
    }

    [BindProperty]
    public bool isWorkflowNoticeCreateUser
    {
        get => _workflowNoticeCreateUser;
        set => _workflowNoticeCreateUser = value;
    }

    [BindProperty]
    public bool isWorkflowNoticeAllUser
    {
        get => _workflowNoticeAllUser;
        set => _workflowNoticeAllUser = value;
    }
    #endregion

    public string strMessage
    {
        get => _message;
        set => _message = value;
    }

    public void OnGet()
    {
        Fill();
        // 缺省主办人：步骤的默认主办人，没有时为第一位可选的人员
        strHostUserId ??= _prcsUserIdDefault;
        // The null-conditional skips the loop when Fill set no host list, which happens when it
        // stopped early or the preselected step is 0.
        listHostUserId?.ForEach(item => item.Selected = item.Value == strHostUserId);
    }

    /// <summary>
    /// The default host of the preselected step, set by Fill. It stays empty when Fill sets no user
    /// step.
    /// </summary>
    private string _prcsUserIdDefault = "";

    /// <summary>
    /// 当前步骤、经过的步骤、可转去的步骤（prcs_to 为所选，缺省第一项）及其可选的经办人；不能监控或工作不在办理中时只有信息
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
        string strCulture = CultureInfo.CurrentUICulture.Name;
        dvwPassed = WorkflowCore.RunProcessFixupPassed(longRunId, strCulture).DefaultView;
        List<DataRow> listCurrent = WorkflowCore.GetCurrentWorkByMonitor(User.Identity.Name, longRunId).Rows.Cast<DataRow>()
            .OrderByDescending(dr => Convert.ToString(dr["host_flag"]) == "1").ToList();
        if (listCurrent.Count == 0)
        {
            strMessage = "工作不在办理中";
            // Clearing IsOp lets OnPost treat a run nobody is handling like one the user can't
            // monitor, so it stops before making any change.
            info.IsOp = false;
            return info;
        }
        strCurrentPrcsId = info.PrcsId.ToString();
        strCurrentPrcsName = info.PrcsName;
        strCurrentUserName = string.Join(",", listCurrent.Select(dr => Convert.ToString(dr["user_name"])));
        // NextSteps returns the options and, through the out parameter, the step to preselect.
        listFlowPrcs = FixupForwardStep.NextSteps(longRunId, info.PrcsId, strCulture, strPrcsTo, out intPrcsTo);
        strSelectFlowPrcs = intPrcsTo.ToString();
        isUserVisible = intPrcsTo != 0;
        isNotificationVisible = true;
        if (isUserVisible)
        {
            // Step rules are read only for a real next step; for 0 the user fields keep their
            // defaults.
            FixupForwardStep step = new FixupForwardStep(longRunId, intPrcsTo);
            intUserFilter = step.intUserFilter;
            intAutoType = step.intAutoType;
            intUserLock = step.intUserLock;
            isTopDefault = step.isTopDefault;
            listHostUserId = step.listHostUserId;
            _prcsUserIdDefault = step.strHostUserId;
            strUserPrompt = step.strUserPrompt;
        }
        strLitButton = intPrcsTo == 0 ? "结束工作" : "转交";
        return info;
    }

    /// <summary>
    /// 监控人转交到所选步骤（strRealPrcsTo）：主办人 strHostUserId 与经办人 strPrcsUserId（逗号分隔）须为该步骤可选的人员；
    /// 所选为“结束”（0）时结束工作。按所选通知下一步经办人、创建人、全部经办过的人员
    /// </summary>
    public void OnPost()
    {
        WorkflowRunInfoMonitor info = Fill();
        if (!info.IsOp)
            return;
        // The posted step must parse and appear in the list Fill has just rebuilt, so a step not
        // reachable from the current one is refused. For example, "03" parses to 3 and is compared
        // as "3", so it passes only if an item has the value "3".
        if (!int.TryParse(strRealPrcsTo, out int intRealPrcsTo) || !listFlowPrcs.Any(item => item.Value == intRealPrcsTo.ToString()))
        {
            strMessage = "请选择下一步骤";
            return;
        }
        string strUserId = User.Identity.Name;
        bool isAdministrator = User.IsInRole(ExpressOA.Common.SecurityAdmin.PrivAuth);
        FlowData fd = new FlowData(HttpContext);
        // int.Parse needs the signed-in name to be numeric. The number is passed to the notice
        // helpers.
        int intUserId = int.Parse(strUserId);
        if (intRealPrcsTo == 0)
        {
            // Ending passes no recipients, target step 0, zero flags and an empty trailing text.
            WorkflowCore.RunProcessForwardByManager(longRunId, info.PrcsId, strUserId, "", 0, 0, 0, "", isAdministrator);
            if (isWorkflowNoticeCreateUser)
                FixupForwardStep.NotifyCreateUser(HttpContext, fd, intUserId, longRunId, "工作已结束：" + strRunName);
            strMessage = "工作已结束";
            dvwPassed = WorkflowCore.RunProcessFixupPassed(longRunId, CultureInfo.CurrentUICulture.Name).DefaultView;
            return;
        }
        // Recipients resolves the posted host and handler ids against the target step. An empty
        // result means nothing usable was chosen.
        List<string> listTo = FixupForwardStep.Recipients(longRunId, intRealPrcsTo, strHostUserId, strPrcsUserId);
        if (listTo.Count == 0)
        {
            strMessage = "请选择经办人";
            return;
        }
        // The host flag is set only when the first recipient equals the trimmed posted host. In
        // that case the call gets 1 and 0; otherwise it gets 0 and 2.
        bool isHost = !string.IsNullOrEmpty(strHostUserId) && listTo[0] == strHostUserId.Trim();
        WorkflowCore.RunProcessForwardByManager(longRunId, info.PrcsId, strUserId, string.Join(",", listTo), intRealPrcsTo, isHost ? 1 : 0, isHost ? 0 : 2, "", isAdministrator);
        // Notices go out after the forward call, and the three checkboxes decide who is told.
        FixupForwardStep.Notify(HttpContext, fd, intUserId, longRunId, strRunName, listTo, isNotification, isWorkflowNoticeCreateUser, isWorkflowNoticeAllUser);
        strMessage = "工作已转交";
        // Reloaded so the passed steps include the step just forwarded.
        dvwPassed = WorkflowCore.RunProcessFixupPassed(longRunId, CultureInfo.CurrentUICulture.Name).DefaultView;
    }
}
