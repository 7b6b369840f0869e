/*
 * Supplies the people picker for one target step of a run. After a monitor-rights check it loads
 * the step's title, the departments and users that step allows, the signed-in user's department,
 * and a comma list of all allowed user ids. Without rights it sets only strMessage, and the views
 * stay unset. The page has only OnGet.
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
public class fixup_user_selectModel : PageModel
{
    #region "属性"
    private readonly IStringLocalizer<fixup_user_selectModel>? _stringLocalizer;
    #endregion
    #region "本地变量"
    private long _runId;
    private int _prcsTo;
    public DataView dvwDept;
    public DataView dvwUser;
    public int intCurrentDeptId;
    public string strUserList;
    public string strTitle;
    #endregion

    public fixup_user_selectModel(IStringLocalizer<fixup_user_selectModel>? stringLocalizer)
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
    public int intPrcsTo
    {
        get => _prcsTo;
        set => _prcsTo = value;
    }
    #endregion

    private string _message;
    public string strMessage
    {
        get => _message;
        set => _message = value;
    }

    /// <summary>
    /// 选人：步骤 prcs_to 可选的部门与人员（可监控的人才可选）
    /// </summary>
    public void OnGet()
    {
        WorkflowRunInfoMonitor info = new WorkflowRunInfoMonitor(longRunId, User.Identity.Name);
        if (!info.IsOp)
        {
            strMessage = string.IsNullOrEmpty(info.strError) ? "无监控此工作的权限！" : info.strError;
            return;
        }
        DataTable dtbStep = WorkflowCore.RunProcessGetInfo(longRunId, intPrcsTo);
        // The title is "id. name", for example "3. Review" for step 3, or just the id when no step
        // row is found.
        strTitle = dtbStep.Rows.Count > 0 ? intPrcsTo + ". " + dtbStep.Rows[0]["prcs_name"] : intPrcsTo.ToString();
        dvwDept = WorkflowCore.RunProcessByDept(longRunId, intPrcsTo).DefaultView;
        dvwUser = WorkflowCore.RunProcessByUser(longRunId, intPrcsTo).DefaultView;
        // The DeptCode claim is parsed as a number; a missing or non-numeric claim gives 0.
        intCurrentDeptId = int.TryParse(User.FindFirst("DeptCode")?.Value, out int intDeptId) ? intDeptId : 0;
        // A comma list of every user_id in dvwUser, in view order, for example "5,8,13".
        strUserList = string.Join(",", dvwUser.Cast<DataRowView>().Select(row => Convert.ToString(row["user_id"])));
    }
}
