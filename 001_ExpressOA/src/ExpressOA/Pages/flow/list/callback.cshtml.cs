/*
 * Runs the FLOW_RUN_CALLBACK_POST stored procedure on a workflow run for the signed-in user, but
 * only after a guard query finds no blocking rows for that user. The guard counts the user's
 * flow_run_prcs rows for the run that are active (OP_FLAG '1'), or idle but on a step some row of
 * the run has pushed past PRCS_FLAG 2. The procedure's ERROR_MESSAGE output becomes strMessage. It
 * is blanked when it contains either callback notice text, and a user-log object is filled with
 * the run id.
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
    public class callbackModel : PageModel
    {
        private readonly IStringLocalizer<callbackModel> _stringLocalizer;

        public callbackModel(IStringLocalizer<callbackModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// url: callback.aspx&run_id={Request["run_id"]}
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        public string strMessage { get; set; }


        public void OnGet()
        {
            int intUserId = this.GetOnlineUserId();
            // This placeholder is what the page shows whenever the handler returns early, either
            // because there is no result row or because the guard count is nonzero.
            strMessage = "speed!";

            // The subquery collects step ids from any row of the same run whose PRCS_FLAG exceeds
            // 2. An idle row (OP_FLAG '0') of this user whose FLOW_PRCS is one of those ids
            // therefore counts as blocking, just like an active row does.
            string strSql = @"
SELECT
    COUNT(*) AS RECORDS
FROM
    flow_run_prcs
WHERE
    RUN_ID = @RUN_ID
    AND USER_ID = @USER_ID
    AND(
        OP_FLAG = '1' OR(
            OP_FLAG = '0' AND(
                FLOW_PRCS IN(
                    SELECT
                        FRPT.PRCS_ID
                    FROM
                        flow_run_prcs AS FRPT
                    WHERE
                        FRPT.PRCS_FLAG > 2
                        AND FRPT.RUN_ID = @RUN_ID
                )
            )
        )
    );
";
            string strSql2 = "SET NOCOUNT ON";
            List<Common.SqlParameter> listParameters = new List<Common.SqlParameter>
            {
                new Common.SqlParameter("@RUN_ID", longRunId),
                new Common.SqlParameter("@USER_ID", intUserId)
            };

            // The result is read by the column alias, so the RECORDS alias in the query and the
            // key used below must stay identical.
            Dictionary<string, object> di = FlowData.ExecuteScalar2(
                            HttpContext, strSql, strSql2, listParameters);
            int intRecordsCount;
            if (di == null)
            {
                return;
            }

            intRecordsCount = Convert.ToInt32(di["RECORDS"]);

            // Any matching row, whether active or idle on an advanced step, stops the handler
            // before the procedure runs.
            if (intRecordsCount != 0)
            {
                return;
            }

            // 执行存储过程
            strSql = @"BEGIN
EXEC FLOW_RUN_CALLBACK_POST @RUN_ID = @RUN_ID, 
    @USER_ID = @USER_ID,
    @ERROR_MESSAGE = @ERROR_MESSAGE OUTPUT

SELECT @ERROR_MESSAGE as ERROR_MESSAGE;
END;";

            // The callback notice text is fetched before the call so the procedure's message can
            // be compared against it afterwards.
            string callBack = this.Notice().CallBack;
            listParameters = new()
            {
                new Common.SqlParameter("@RUN_ID", longRunId),
                new Common.SqlParameter("@USER_ID", intUserId),
                new Common.SqlParameter("@ERROR_MESSAGE", string.Empty, ExpressOAConst.OUT, 200)
            };

            FlowData.ExecuteNonQuery(HttpContext, strSql, listParameters);

            strMessage = FlowData.GetParameterOutValue(listParameters, "@ERROR_MESSAGE");
            // A message containing either notice string is cleared, so the view shows nothing for
            // those outcomes. Any other text, such as a different error, is shown as is.
            if (strMessage.Contains(callBack) || strMessage.Contains(this.Notice().WorkCallBack))
            {
                strMessage = "";
            }

            UserLog ul = new(HttpContext);
            ul.OpId = "FLOW_CALL_BACK";
            ul.ContentParm = "RUNID=" + longRunId;
            ul.YUserId = intUserId;
            ul.Dispose();
        }
    }
}
