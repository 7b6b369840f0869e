/*
 * Hands the active step of a workflow run over to another user. GET only continues when exactly
 * one active (OP_FLAG '1') row joins to its flow process. It then reads the current step id, name
 * and flow id, sets every active row of the run to OP_FLAG '0', and inserts a new active row for
 * step 1. That row has PRCS_ID 0, an empty USER_ID, PRCS_ROLE set to the current user's id, and
 * PRCS_ID1 set to the previous step. Loading the page therefore already changes the run. POST
 * writes the chosen user into the active row, sends that user a bulletin and logs it, then
 * redirects to the run's get page with OP_TITLE and, when a user was chosen, TO_ID.
 */
using System.Data;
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
    public class fixup_entrustModel : PageModel
    {
        private readonly IStringLocalizer<fixup_entrustModel> _stringLocalizer;

        public fixup_entrustModel(IStringLocalizer<fixup_entrustModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// url: fixup_entrust.aspx?run_id={Request["run_id"]}
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        public string strRunName;
        public DataView dvwPassed;
        public string strLitUser;
        public string strCurrentPrcsId;
        public string strCurrentPrcsName;
        public bool isbtnSubmitVisible;

        /// <summary>
        /// $('#selectForm').attr('action', 'fixup_entrust.aspx?run_id=' + $('#run_id').val());
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listToUserId
        {
            get;
            set;
        }

        /// <summary>
        /// $('#selectForm').attr('action', 'fixup_entrust.aspx?run_id=' + $('#run_id').val());
        /// </summary>
        [BindProperty]
        public string strToUserId { get; set; }

        public string strMessage;

        public void OnGet()
        {
            int intUserId = this.GetOnlineUserId();

            // The list starts with an empty-valued prompt entry.
            listToUserId = new List<SelectListItem>() { new SelectListItem { Text = "请选择", Value = "" } };

            string strSql = @"SELECT FLOW_PRCS, FLOW_RUN_PRCS.USER_ID, FLOW_PROCESS.PRCS_ID, FLOW_RUN_PRCS.OP_FLAG, FLOW_PROCESS.PRCS_NAME, 
                        FLOW_PROCESS.FLOW_ID, FLOW_PROCESS.PRCS_NAME + (CONVERT(VARCHAR, FLOW_RUN_PRCS.FLOW_PRCS)) AS PRCS_NAME2
                        FROM FLOW_RUN_PRCS, FLOW_RUN, FLOW_PROCESS
                        WHERE FLOW_RUN_PRCS.RUN_ID = @RUN_ID AND FLOW_RUN.RUN_ID = FLOW_RUN_PRCS.RUN_ID AND FLOW_RUN_PRCS.PRCS_ID = FLOW_PROCESS.PRCS_ID
                        AND FLOW_PROCESS.FLOW_ID = FLOW_RUN.FLOW_ID
                        AND FLOW_RUN.FLOW_ID = FLOW_RUN_PRCS.FLOW_ID
                        AND OP_FLAG = '1'
                        ORDER BY FLOW_PRCS, TURN_ID";
            List<SqlParameter> listParameters;

            listParameters = new List<SqlParameter>
                    {
                        new SqlParameter("@RUN_ID", longRunId),
                    };
            DataView dv = FlowData.ExecuteDataView(HttpContext, CommandType.Text, strSql, listParameters);
            // Zero active rows, or more than one, hide the submit button and stop before any
            // change is made to the run.
            if (dv.Count != 1)
            {
                isbtnSubmitVisible = false;
                return;
            }
            else
            {
                isbtnSubmitVisible = true;
            }

            // Only the first row of this result is read. It supplies the step id, its name via the
            // subquery, and the flow id for the insert.
            strSql = @"SELECT PRCS_ID1, FLOW_RUN.FLOW_ID, PRCS_TIME, TIME_OUT, 
                    (SELECT PRCS_NAME FROM FLOW_PROCESS WHERE FLOW_ID = FLOW_RUN.FLOW_ID AND PRCS_ID1 = PRCS_ID) 
                        AS PRCS_NAME  FROM FLOW_RUN_PRCS, FLOW_RUN
                        WHERE FLOW_RUN.RUN_ID= FLOW_RUN_PRCS.RUN_ID AND FLOW_RUN_PRCS.RUN_ID = @RUN_ID AND OP_FLAG = '1'";
            listParameters = new List<SqlParameter>
                    {
                        new SqlParameter("@RUN_ID", longRunId),
                    };
            dv = FlowData.ExecuteDataView(HttpContext, CommandType.Text, strSql, listParameters);

            strCurrentPrcsId = dv[0]["PRCS_ID1"].ToString();
            strCurrentPrcsName = dv[0]["PRCS_NAME"].ToString();
            int intFlowId = Convert.ToInt32(dv[0]["FLOW_ID"]);

            // Every active row of the run is deactivated first, so the row inserted next becomes
            // the only active one.
            strSql = "UPDATE FLOW_RUN_PRCS SET OP_FLAG = '0'"
                        + " WHERE OP_FLAG = '1'"
                        + " AND RUN_ID = @RUN_ID";
            listParameters = new List<SqlParameter>
                    {
                        new SqlParameter("@RUN_ID", longRunId),
                    };
            FlowData.ExecuteNonQuery(HttpContext, CommandType.Text, strSql, listParameters);

            // The new row holds an empty USER_ID until OnPost fills it with the chosen user.
            strSql = @"INSERT INTO FLOW_RUN_PRCS (RUN_ID, FLOW_ID, FLOW_PRCS, PRCS_ID, PRCS_FLAG, USER_ID, PRCS_DEPT, 
                       PRCS_ROLE, PRCS_USER, TOP_FLAG, PRCS_TIME, OP_FLAG, TIME_OUT, PRCS_ID1) VALUES
                        (@RUN_ID, @FLOW_ID, '1', 0, '2', '', '0', @ROLE_ID, '', '0',   
                        CONVERT('VARCHAR(10)', GETDATE(), 120) + ' ' + CONVERT('VARCHAR(8)', GETDATE(), 24),'1',0, @PRCS_ID1)";
            listParameters = new List<SqlParameter>
                    {
                        new SqlParameter("@RUN_ID", longRunId),
                        new SqlParameter("@FLOW_ID", intFlowId),
                        new SqlParameter("@ROLE_ID", intUserId),
                        new SqlParameter("@PRCS_ID1", strCurrentPrcsId),
                    };
            FlowData.ExecuteNonQuery(HttpContext, CommandType.Text, strSql, listParameters);
        }

        public void OnPost()
        {
            int intUserId = this.GetOnlineUserId();

            string strAppend = "";

            // With no user chosen, the update, bulletin and log are all skipped, but the redirect
            // still happens.
            if (!string.IsNullOrEmpty(strToUserId))
            {
                // The update targets all active rows of the run. After GET has run, that is the
                // single inserted row.
                string strSql = @"UPDATE FLOW_RUN_PRCS SET USER_ID = @USER_ID WHERE OP_FLAG = '1' AND RUN_ID = @RUN_ID";
                List<SqlParameter> listParameters = new List<SqlParameter>
                    {
                        new SqlParameter("@RUN_ID", longRunId),
                        new SqlParameter("@USER_ID", strToUserId),
                    };
                FlowData.ExecuteNonQuery(HttpContext, CommandType.Text, strSql, listParameters);

                FlowData fd = new FlowData(HttpContext);
                // The chosen user is the only recipient. The title combines the entrust notice,
                // the current user's display name and the shift-work notice.
                fd.SendBulletin(HttpContext, intUserId,
                                strToUserId,   // PRIV_ID
                                "",     // PRIV_DEPT
                                "",     // PRIV_ROLE
                                this.Notice().FixupEntrust + FlowData.ConvertIdToName2(HttpContext, "USER", intUserId) + this.Notice().ShiftWork,     // 工作移交
                                this.Notice().WorkWillBeDo, // BULLETIN_CONTENT 14
                                "0",
                                DateTime.Now.ToString(),
                                0,  //  ASP_ID
                                "",    //  FORMAT
                                "");    //  SMS_REMIND

                UserLog ul = new UserLog(HttpContext);
                ul.OpId = "FLOW_ENTRUST";
                ul.ContentParm = "RUNID=" + longRunId;
                ul.AddLog();
            }


            // For example, with run 35 and user 17 the redirect target becomes
            // /flow/list/get?id=35&OP_TITLE=<Revolve text>!&TO_ID=17.
            strAppend += $"OP_TITLE={this.NoticeLang().Revolve}!";   // 流转自定义协办
            if (!string.IsNullOrEmpty(strToUserId))
                strAppend += $"&TO_ID={strToUserId}";   // 经办人开启工作流

            string strURL = $"/flow/list/get?id={longRunId}&" + strAppend;
            Response.Redirect(strURL);
        }
    }
}
