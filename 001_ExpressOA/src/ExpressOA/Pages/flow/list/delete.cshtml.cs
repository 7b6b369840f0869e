/*
 * Handles a POST that deletes a workflow run, but only if the signed-in user has a step on it. It
 * loads the run's process info by run id, then looks up the user's row in flow_run_prcs for the
 * current turn. It stops with a notice if the lookup returns nothing or a user id of 0. Otherwise
 * it deletes the flow_run row, calls CutTheRunRelation with the previous and next run ids, removes
 * the run's attachments and writes a FLOW_DELETE user log.
 */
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
    public class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;

        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// url: delete.aspx&run_id={Request["run_id"]}
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        public string strMessage { get; set; }

        public void OnPost()
        {
            int intUserId = this.GetOnlineUserId();
            // This placeholder is replaced on each early return, so it survives only when the
            // deletion runs to the end.
            strMessage = "delete!";

            // sql和sql2中的USER_ID变量是一样的，ExecuteScalar2()也只赋值了一次。
            FlowRunProcessInfo info = new FlowRunProcessInfo();
            info.RunId = longRunId;

            FlowData fd = new FlowData(HttpContext);
            // The returned object replaces info, and its TurnId, PrevRunId and NextRunId are used
            // below.
            info = fd.GetFlowRunProcessInfoByRunIdOnly(info);

            //-----  防止无办理权限的强制进入  -----
            string strSql = @"
SELECT
    PRCS_FLAG,
    OP_FLAG,
    FLOW_PRCS,
    PRCS_ID
FROM
    flow_run_prcs
WHERE
    RUN_ID = @RUN_ID
    AND USER_ID = @USER_ID
    AND TURN_ID = @TURN_ID
ORDER BY
    FLOW_PRCS;
";

            string strSql2 = @"SET NOCOUNT ON
-- 同一工作，同一人只有一个经办角色
-- 根据RUN_ID，USER_ID，TURN_ID精确查找
SELECT
    ISNULL(MAX(USER_ID), 0) AS USER_ID
FROM
    flow_run_prcs
WHERE
    RUN_ID = @RUN_ID
    AND USER_ID = @USER_ID
    AND TURN_ID = @TURN_ID;
";
            List<Common.SqlParameter> listParameters = new()
                {
                    new Common.SqlParameter("@RUN_ID", info.RunId),
                    new Common.SqlParameter("@USER_ID", intUserId),
                    new Common.SqlParameter("@TURN_ID", info.TurnId),
                    new Common.SqlParameter("@ERROR_MESSAGE", string.Empty, ExpressOAConst.OUT, 200)
                };

            // Because strSql2 wraps the result in ISNULL(MAX(USER_ID), 0), a user with no row for
            // this run and turn gets USER_ID 0 instead of an empty result. For example, user 15
            // with no step yields "0" and is rejected below.
            Dictionary<string, object> di = FlowData.ExecuteScalar2(
                            HttpContext, strSql, strSql2, listParameters);
            if (di == null)
            {
                strMessage = this.Notice().RunIsNotExist;    //工作不存在！！！
                return;
            }

            string strUserId = di["USER_ID"].ToString();
            if (    // 无办理权限
                strUserId == "0")
            {
                strMessage = this.Notice().NoActPriv;    //无当前工作的办理权限！
                return;
            }

            strSql = "delete from flow_run where RUN_ID = @RUN_ID; -- DEL";
            listParameters = new List<Common.SqlParameter>
                {
                    new Common.SqlParameter("@RUN_ID", longRunId),
                };
            FlowData.ExecuteNonQuery(HttpContext, SecurityAdmin.PrivAuth, strSql, listParameters);

            // 修改附近上下级的关系
            int intPrevRunId = info.PrevRunId;
            int intNextRunId = info.NextRunId;

            fd.CutTheRunRelation(HttpContext, longRunId, intPrevRunId, intNextRunId);
            fd.DeleteAttachmentByRunId(longRunId);

            UserLog ul = new UserLog(HttpContext);
            ul.OpId = "FLOW_DELETE";
            ul.YUserId = intUserId;
            // This records which run was removed, for example "RUNID=42".
            ul.Content = "RUNID=" + longRunId;
            ul.AddLog();
        }
    }
}
