/*
 * Feeds the user-picker page for one target step of a run: the departments and users that step
 * allows, plus the step title and user filter. Only operators of the current step get data;
 * everyone else gets only a message. strUserList joins the ids of all users the step allows so the
 * page can use them as one string.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Brasator.FlowCore;
using ExpressOA.Base;

namespace ExpressOA.Pages.flow.list
{
    [Authorize]
    public class fixup_user_selectModel : PageModel
    {
        private readonly IStringLocalizer<fixup_user_selectModel> _stringLocalizer;

        public fixup_user_selectModel(IStringLocalizer<fixup_user_selectModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Both values come from the query string of the picker link, so they bind on GET.
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        [BindProperty(Name = "prcs_to", SupportsGet = true)]
        public int intPrcsTo { get; set; }


        private long longFlowId = 0;
        private int intPriv = 0;

        public DataView dvwDept;
        public DataView dvwUser;

        public int intCurrentDeptId = 0;

        public string strUserList = "";
        public string strTitle = "";

        private string strUserId = "";

        public string strMessage { get; set; }

        /// <summary>
        /// 选人：步骤 prcs_to 可选的部门与人员（经办人才可选）
        /// </summary>
        public void OnGet()
        {
            strUserId = User.Identity.Name;
            WorkflowRunInfo info = new WorkflowRunInfo(longRunId, strUserId);
            longFlowId = info.FlowId;
            if (!info.IsOp)
            {
                strMessage = string.IsNullOrEmpty(info.strError) ? "无当前工作的办理权限！" : info.strError;
                return;
            }
            // Step row for prcs_to in this run; it may have no rows, and the two lines below fall
            // back in that case.
            DataTable dtbStep = WorkflowCore.RunProcessGetInfo(longRunId, intPrcsTo);
            // Example: step 3 named "审批" gives "3. 审批"; with no step row the title is just "3".
            strTitle = dtbStep.Rows.Count > 0 ? intPrcsTo + ". " + dtbStep.Rows[0]["prcs_name"] : intPrcsTo.ToString();
            // The step's user_filter setting, or 0 when the step row is missing.
            intPriv = dtbStep.Rows.Count > 0 ? Convert.ToInt32(dtbStep.Rows[0]["user_filter"]) : 0;
            dvwDept = WorkflowCore.RunProcessByDept(longRunId, intPrcsTo).DefaultView;
            dvwUser = WorkflowCore.RunProcessByUser(longRunId, intPrcsTo).DefaultView;
            // The current user's department from the DeptCode claim; it falls back to 0 when the
            // claim is missing or not an integer.
            intCurrentDeptId = int.TryParse(User.FindFirst("DeptCode")?.Value, out int intDeptId) ? intDeptId : 0;
            // Example: users with ids 5, 8 and 13 give "5,8,13"; no users gives "".
            strUserList = string.Join(",", dvwUser.Cast<DataRowView>().Select(row => Convert.ToString(row["user_id"])));
        }
    }
}
