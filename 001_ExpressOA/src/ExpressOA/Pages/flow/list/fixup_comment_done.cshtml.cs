/*
 * Marks the signed-in user's countersign step as handled in a run. It first reads the user's
 * active (OP_FLAG '1') row in flow_run_prcs to get PRCS_ID1 and the stored USER_ID. It then
 * changes TOP_FLAG from '1' to '0' on that user's active row for that step. A missing row, an
 * empty PRCS_ID1, or an update that changes nothing all produce the no-permission notice. Success
 * sets a completion message and writes a user log entry with the run and step.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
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
    public class fixup_comment_doneModel : PageModel
    {
        private readonly IStringLocalizer<fixup_comment_doneModel> _stringLocalizer;

        public fixup_comment_doneModel(IStringLocalizer<fixup_comment_doneModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// url: fixup_comment_done.aspx?run_id={Request["run_id"]}
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        public string strMessage { get; set; }

        public void OnGet()
        {
            int intUserId = this.GetOnlineUserId();

            string strSql;
            List<Common.SqlParameter> listParameters;
            
            // Only the user's active row counts, and only the first row returned is used.
            strSql = @"SELECT PRCS_ID1, USER_ID FROM flow_run_prcs WHERE RUN_ID = @RUN_ID AND USER_ID = @USER_ID AND OP_FLAG = '1'";
            listParameters = new List<Common.SqlParameter>
            {
                new Common.SqlParameter("@RUN_ID", longRunId),
                new Common.SqlParameter("@USER_ID", intUserId.ToString())
            };
            
            DataView dv = FlowData.ExecuteDataView(HttpContext, System.Data.CommandType.Text, strSql, listParameters);

            // An absent row and an empty PRCS_ID1 are treated alike, as lacking permission.
            if (dv.Count == 0 || dv[0]["PRCS_ID1"].ToString().Length == 0)
            {
                strMessage = this.Notice().NoActPriv;
                return;
            }

            string strPrcsId1 = dv[0]["PRCS_ID1"].ToString();
            // The stored USER_ID is used when it parses as an integer; otherwise the update falls
            // back to the signed-in id.
            int intUserId1 = int.TryParse(dv[0]["USER_ID"].ToString(), out int intRowUserId) ? intRowUserId : intUserId;

            // The TOP_FLAG = '1' condition makes the update a one-time change. A repeated request
            // matches no row and gets the no-permission notice.
            strSql = @"update flow_run_prcs set TOP_FLAG = '0'
                        where RUN_ID = @RUN_ID
                            and USER_ID = @USER_ID
                            and PRCS_ID = @PRCS_ID1
                            and OP_FLAG = '1'
                            and TOP_FLAG ='1'";
            listParameters = new List<Common.SqlParameter>
            {
                new Common.SqlParameter("@RUN_ID", longRunId),
                new Common.SqlParameter("@USER_ID", intUserId1),
                new Common.SqlParameter("@PRCS_ID1", strPrcsId1)
            };
            
            int affected = FlowData.ExecuteNonQuery(HttpContext, SecurityAdmin.PrivAuth, strSql, listParameters);

            // Zero affected rows means no active row at this step still had TOP_FLAG '1'.
            if (affected == 0)  // 没有办理权限！
            {
                strMessage = this.Notice().NoActPriv;
                return;
            }
            strMessage = "办理完毕";

            // The log records the run id and step, attributed to the signed-in user.
            UserLog ul = new UserLog(HttpContext);
            ul.OpId = "FLOW_COMMENT_DONE";
            ul.Content = "RUNID=" + longRunId + ", FLOW_PRCS=" + strPrcsId1;
            ul.YUserId = intUserId;
            ul.AddLog();
        }
    }
}
