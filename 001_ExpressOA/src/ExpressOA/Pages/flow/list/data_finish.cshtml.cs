/*
 * Runs the FLOW_RUN_DATA_FINISH stored procedure for the signed-in user on a run, passing today's
 * date. It only does so when the user has a row in the run that is active (OP_FLAG '1') with
 * PRCS_FLAG 5. The guard is the reverse of a "no rows" check: a zero count stops the handler and
 * leaves the placeholder message. The procedure's ERROR_MESSAGE output is shown unless it contains
 * one of two notice strings, and a user-log object records the run id.
 */
using ExpressOA.Common;
using ExpressOA.Data;
using ExpressOA.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.list
{
    [Authorize]
    public class data_finishModel : PageModel
    {
        private readonly IStringLocalizer<data_finishModel> _stringLocalizer;

        public data_finishModel(IStringLocalizer<data_finishModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// url: data_finish.aspx&run_id={Request["run_id"]}
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        public string strMessage { get; set; }

        public void OnGet()
        {
            int intUserId = this.GetOnlineUserId();
            // This placeholder remains the message when the guard query returns no row or a zero
            // count.
            strMessage = "speed!";

            // Only rows that are both active and at PRCS_FLAG 5 for this user qualify. A user
            // whose row is at any other flag value gets no procedure call.
            string strSql = @"
SELECT
    COUNT(*) AS RECORDS
FROM
    flow_run_prcs
WHERE
    RUN_ID = @RUN_ID
    AND USER_ID = @USER_ID 
    AND PRCS_FLAG = 5
    AND OP_FLAG = '1'; --离线批量审批判断：只有超时前结束工作时，才在批量审批中显示
";
            string strSql2 = "SET NOCOUNT ON";
            List<Common.SqlParameter> listParameters = new List<Common.SqlParameter>
            {
                new Common.SqlParameter("@RUN_ID", longRunId),
                new Common.SqlParameter("@USER_ID", intUserId)
            };

            Dictionary<string, object> di = FlowData.ExecuteScalar2(
                            HttpContext, strSql, strSql2, listParameters);
            int intRecordsCount;
            if (di == null)
            {
                return;
            }

            intRecordsCount = Convert.ToInt32(di["RECORDS"]);
            // Zero qualifying rows means there is nothing to finish, so the procedure is skipped.
            if (intRecordsCount == 0)
            {
                return;
            }

            // 更新时间(AUTO_EDIT = '0'： 自动更新到下一步办理经办人)
            strSql = @"BEGIN
EXEC FLOW_RUN_DATA_FINISH @RUN_ID = @RUN_ID, 
    @USER_ID = @USER_ID,
    @TODAY = @TODAY,
    @ERROR_MESSAGE = @ERROR_MESSAGE OUTPUT
END;";
            listParameters = new()
            {
                new Common.SqlParameter("@RUN_ID", longRunId),
                new Common.SqlParameter("@USER_ID", intUserId),
                new Common.SqlParameter("@TODAY", DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss")),
                new Common.SqlParameter("@ERROR_MESSAGE", string.Empty, ExpressOAConst.OUT, 200)
            };

            FlowData.ExecuteNonQuery(HttpContext, strSql, listParameters);

            strMessage = FlowData.GetParameterOutValue(listParameters, "@ERROR_MESSAGE");
            // Messages containing the NotSubmit or NotInProcess notice are blanked, so those
            // outcomes show nothing. Any other procedure message is displayed.
            if (strMessage.Contains(this.Notice().NotSubmit) || strMessage.Contains(this.Notice().NotInProcess))
            {
                strMessage = "";
            }

            // The log carries the fixed operation id and the run id for this request.
            UserLog ul = new(HttpContext);
            ul.OpId = "FLOW_DATA_FINISH";
            ul.ContentParm = "RUNID=" + longRunId;
            ul.YUserId = intUserId;
            ul.Dispose();
        }
    }
}
