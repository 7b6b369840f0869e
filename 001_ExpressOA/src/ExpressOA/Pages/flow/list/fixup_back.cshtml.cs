/*
 * Lets a user send a workflow run back to an earlier step. GET fills a dropdown with candidate
 * rows from flow_run_prcs: not transferred, not already returned, whose PRCS_ID differs from
 * FLOW_PRCS, and that have a handler. It then sets strMessage when the run is missing, has a
 * nonzero PARENT, or has child runs. POST calls OnGet again so the list and checks come from the
 * database, stops on any message, and requires the user to be operating the run. It validates the
 * chosen "step,user" value against the rebuilt list, calls WorkflowCore.RunProcessTurnBack,
 * confirms the target step now has unfinished users, and can notify them by bulletin.
 */
using System.Data;
using Brasator.FlowCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using ExpressOA.Common;
using ExpressOA.Data;
using ExpressOA.Extensions;

namespace ExpressOA.Pages.flow.list
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class fixup_backModel : PageModel
    {
        private readonly IStringLocalizer<fixup_backModel> _stringLocalizer;

        public fixup_backModel(IStringLocalizer<fixup_backModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// url: fixup_back.aspx?run_id={Request["run_id"]}
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        /// <summary>
        /// $('#forwardForm').submit();
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listPrcsId
        {
            get;
            set;
        }

        /// <summary>
        /// $('#forwardForm').submit();
        /// </summary>
        [BindProperty]
        public string strPrcsId { get; set; }

        [BindProperty]
        public bool isNotification { get; set; }

        public string strRunName;
        public string strMessage;

        ///GET: /flow/fixup_back?run_id=35
        public void OnGet()
        {
            int intUserId = this.GetOnlineUserId();

            // The first entry has an empty value. OnPost ignores it when validating the choice, so
            // leaving the placeholder selected is rejected.
            listPrcsId = new List<SelectListItem>() { new SelectListItem { Text = "请选择", Value = "" } };

            string strSql;
            List<Common.SqlParameter> listParameters;

            // Privileged users see every candidate step of the run without the membership
            // condition.
            if (User.IsInRole(SecurityAdmin.PrivAuth))     // 授权
            {
                strSql = @"SELECT PRCS_ID, USER_ID
                FROM flow_run_prcs
                WHERE RUN_ID = @RUN_ID
                    AND PRCS_ID != FLOW_PRCS
                    AND TRANSFER = '0'
                    AND BACK = '0'";
                listParameters = new List<Common.SqlParameter>
                {
                        new Common.SqlParameter("@RUN_ID", longRunId),
                };
            }
            else
            {
                // The EXISTS subquery does not refer to the outer row. It is therefore true for
                // all candidate rows or for none, so a user either sees the whole list or an empty
                // one.
                strSql = @"SELECT PRCS_ID, USER_ID
                            FROM flow_run_prcs
                            WHERE RUN_ID = @RUN_ID
                                AND PRCS_ID != FLOW_PRCS
                                AND TRANSFER = '0'
                                AND BACK = '0'
                                AND EXISTS (SELECT 1 FROM flow_run_prcs AS P WHERE P.RUN_ID = @RUN_ID
                                    AND (P.USER_ID in (@SYS_EMP, CONVERT(VARCHAR, @USER_ID))" +
                                    " OR P.PRIV_USER like CONCAT('%,', @USER_ID, ',%')))";
                listParameters = new List<Common.SqlParameter>
                {
                    new Common.SqlParameter("@RUN_ID", longRunId),
                    new Common.SqlParameter("@USER_ID", intUserId),
                    new Common.SqlParameter("@SYS_EMP", SecurityAdmin.SysEmp)
                };
            }

            DataView dsService = FlowData.ExecuteDataView(HttpContext, System.Data.CommandType.Text, strSql, listParameters);
            foreach (DataRowView drv in dsService)
            {

                string strPUserId = drv["USER_ID"].ToString();
                // Rows with no handler id are left out, so only steps with a recorded handler can
                // be chosen.
                if (!string.IsNullOrEmpty(strPUserId))  // 有主办人时，加入列表
                {
                    // The option value has the form "PRCS_ID,USER_ID", for example "3,17". OnPost
                    // parses only the part before the first comma, which gives step 3.
                    string _str = drv["PRCS_ID"].ToString() + "," + drv["USER_ID"].ToString();
                    SelectListItem newItem = new SelectListItem();
                    newItem.Value = _str;
                    newItem.Text = "step: " + drv["PRCS_ID"].ToString() + ", usr: " + drv["USER_ID"].ToString();
                    listPrcsId.Add(newItem);
                }
            }

            strSql = @"SELECT PARENT,
                    (SELECT P.RUN_NAME FROM flow_run AS P WHERE P.RUN_ID = flow_run.PARENT) AS RUN_NAME,
                    flow_run.FLOW_ID
                FROM flow_run
                WHERE RUN_ID = @RUN_ID";
            listParameters = new List<Common.SqlParameter>
            {
                    new Common.SqlParameter("@RUN_ID", longRunId),
            };

            DataView dv = FlowData.ExecuteDataView(HttpContext, System.Data.CommandType.Text, strSql, listParameters);

            // The checks run in order, and only the first failing one sets the message. A missing
            // run stops there, so the PARENT column is never read from an empty view.
            if (dv.Count == 0)
                strMessage = this.Notice().RunIsNotExist;
            else
            if (Convert.ToInt32(dv[0]["PARENT"]) != 0)
            {
                // Only in this case is the run title filled, from the parent run's name joined
                // with the associated-work text.
                strRunName = dv[0]["RUN_NAME"] + this.NoticeLang().AssociatedNow;
                strMessage = this.NoticeLang().IsMainWorkingCannotReturn;    // "当前工作是主办工作，无法回退！"
            }
            else
            if (!string.IsNullOrEmpty(FlowData.ChildRunExist(HttpContext, longRunId)))
                strMessage = this.Notice().HaveChildCannotReturn;    // "当前工作存在子工作，无法回退！";
        }

        /// <summary>
        /// 回退到所选的步骤（strPrcsId 为“步骤号,人员编号”）：工作回到该步骤最近一次的经办人手中；isNotification 时通知他们
        /// </summary>
        public void OnPost()
        {
            // Re-running OnGet replaces the posted listPrcsId with the list built from the
            // database. Validation below therefore uses server data, and any blocking message from
            // GET ends the post.
            OnGet();
            if (!string.IsNullOrEmpty(strMessage))
                return;
            WorkflowRunInfo info = new WorkflowRunInfo(longRunId, User.Identity.Name);
            // WorkflowRunInfo decides whether the current user operates the run. Users who do not
            // get the no-permission notice.
            if (!info.IsOp)
            {
                strMessage = this.Notice().NoActPriv;
                return;
            }
            // The choice must equal a non-placeholder entry of the rebuilt list, and its leading
            // part must parse as an integer. For example, "3,17" yields target step 3.
            if (!listPrcsId.Any(item => item.Value != "" && item.Value == strPrcsId) || !int.TryParse(strPrcsId.Split(',')[0], out int intToPrcsId))
            {
                strMessage = "请选择回退到的步骤";
                return;
            }
            // The return runs from the run's current step (info.PrcsId) to the chosen step under
            // the current user's name.
            WorkflowCore.RunProcessTurnBack(longRunId, info.PrcsId, User.Identity.Name, intToPrcsId);
            DataTable dtbCurrent = WorkflowCore.NoFinishUser(longRunId);
            // Success is judged by the unfinished-user table containing a row for the target step.
            // If none is found, the failure message is shown instead of the bulletin.
            if (!dtbCurrent.Rows.Cast<DataRow>().Any(dr => Convert.ToInt32(dr["prcs_id"]) == intToPrcsId))
            {
                strMessage = "回退失败：只有主办人可以回退";
                return;
            }
            // The bulletin goes to every unfinished user, joined by commas, and links to the run's
            // get page.
            if (isNotification)
                new FlowData(HttpContext).SendBulletin(HttpContext, this.GetOnlineUserId(), string.Join(",", dtbCurrent.Rows.Cast<DataRow>().Select(dr => Convert.ToString(dr["user_id"]))),
                    "", "", "工作已回退：" + info.RunName, "/flow/list/get?id=" + longRunId, "0", DateTime.Now.ToString(), (int)longRunId, "", "");
            strMessage = "工作已回退";
        }
    }
}
