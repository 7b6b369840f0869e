/*
 * Prepares a forward in a fixed workflow. NextSteps lists the steps reachable from the current one
 * and picks the target. The constructor loads that step's settings and candidate handlers.
 * Recipients narrows the submitted people to those allowed at that step, and Notify sends the
 * bulletins afterwards. All data comes from WorkflowCore by run id and step number, so each call
 * takes the same run id and target step.
 */
using System.Data;
using Brasator.FlowCore;
using ExpressOA.Data;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace ExpressOA.Code
{
    /// <summary>
    /// 固定流程的转交（办理页面 flow/list/fixup_forward 与监控页面 flow/monitor/fixup_forward 共用）：
    /// 可转去的步骤、所转去步骤的设定与可选的经办人、转交的人员与通知
    /// </summary>
    public class FixupForwardStep
    {
        /// <summary>
        /// These step settings are copied from the target step's row; with no row they keep 0 and
        /// false.
        /// </summary>
        public int intUserFilter;
        public int intAutoType;
        public int intUserLock;
        public bool isTopDefault;
        /// <summary>
        /// Each option shows the user name with the department in parentheses and uses the user id
        /// as its value.
        /// </summary>
        public List<SelectListItem> listHostUserId;
        /// <summary>
        /// 缺省主办人：步骤的默认主办人，没有时为第一位可选的人员（没有可选的人员时为空）
        /// </summary>
        public string strHostUserId;
        public string strUserPrompt;

        /// <summary>
        /// 转去的步骤 intPrcsTo 的设定（没有该步骤时为缺省值）与可选的经办人
        /// </summary>
        public FixupForwardStep(long longRunId, int intPrcsTo)
        {
            DataTable dtbStep = WorkflowCore.RunProcessGetInfo(longRunId, intPrcsTo);
            if (dtbStep.Rows.Count > 0)
            {
                intUserFilter = Convert.ToInt32(dtbStep.Rows[0]["user_filter"]);
                intAutoType = Convert.ToInt32(dtbStep.Rows[0]["auto_type"]);
                intUserLock = Convert.ToInt32(dtbStep.Rows[0]["user_lock"]);
                isTopDefault = Convert.ToBoolean(dtbStep.Rows[0]["top_default"]);
            }
            DataTable dtbUser = WorkflowCore.RunProcessByUser(longRunId, intPrcsTo);
            listHostUserId = dtbUser.Rows.Cast<DataRow>().Select(dr => new SelectListItem(dr["user_name"] + " (" + dr["dept_name"] + ")", Convert.ToString(dr["user_id"]))).ToList();
            // The first row with is_host = 1 wins; otherwise the first candidate is used, and an
            // empty list gives an empty id.
            DataRow drHost = dtbUser.Rows.Cast<DataRow>().FirstOrDefault(dr => Convert.ToInt32(dr["is_host"]) == 1) ?? dtbUser.Rows.Cast<DataRow>().FirstOrDefault();
            strHostUserId = drHost == null ? "" : Convert.ToString(drHost["user_id"]);
            strUserPrompt = dtbUser.Rows.Count == 0 ? "该步骤没有可选的经办人" : "请选择主办人与经办人";
        }

        /// <summary>
        /// 当前步骤 intPrcsId 可转去的步骤（步骤号 0 为“结束”）；intPrcsTo 为所选（strPrcsTo 不在其中时为第一项），并已选中
        /// </summary>
        public static List<SelectListItem> NextSteps(long longRunId, int intPrcsId, string strCulture, string strPrcsTo, out int intPrcsTo)
        {
            // Labels: step 3 named Review shows as "3. Review", while step 0 shows only its name.
            List<SelectListItem> listFlowPrcs = WorkflowCore.RunProcessFixupNextInfo(longRunId, intPrcsId, strCulture).Rows.Cast<DataRow>()
                .Select(dr => new SelectListItem(Convert.ToInt32(dr["prcs_id"]) == 0 ? Convert.ToString(dr["prcs_name"]) : dr["prcs_id"] + ". " + dr["prcs_name"], Convert.ToString(dr["prcs_id"]))).ToList();
            // Example: "7" present in the list selects 7; "x" or an unlisted step selects the
            // first item. An empty list makes First throw, so at least one next step must exist.
            int intSelected = int.TryParse(strPrcsTo, out int intTo) && listFlowPrcs.Any(item => item.Value == strPrcsTo) ? intTo : int.Parse(listFlowPrcs.First().Value);
            listFlowPrcs.ForEach(item => item.Selected = item.Value == intSelected.ToString());
            intPrcsTo = intSelected;
            return listFlowPrcs;
        }

        /// <summary>
        /// 转交的人员：主办人 strHostUserId 在前，连同经办人 strPrcsUserId（逗号分隔），去掉空白与重复，只留步骤 intPrcsTo 可选的人员
        /// </summary>
        public static List<string> Recipients(long longRunId, int intPrcsTo, string strHostUserId, string strPrcsUserId)
        {
            // Example: host 5 and "5, 8,,9" give 5, 8, 9 before the check; an empty host is
            // dropped, and each remaining id costs one RunProcessByUserVerify call.
            return new[] { strHostUserId }.Concat((strPrcsUserId ?? "").Split(',')).Select(id => (id ?? "").Trim()).Where(id => id != "").Distinct()
                .Where(id => WorkflowCore.RunProcessByUserVerify(longRunId, intPrcsTo, id)).ToList();
        }

        /// <summary>
        /// 转交后按所选通知下一步经办人（listTo）、创建人、全部经办过的人员（listTo 以外）
        /// </summary>
        public static void Notify(HttpContext httpContext, FlowData fd, int intUserId, long longRunId, string strRunName, List<string> listTo,
            bool isNotification, bool isWorkflowNoticeCreateUser, bool isWorkflowNoticeAllUser)
        {
            // The three flags act independently, so one forward can send up to three bulletins,
            // each stamped with its own DateTime.Now.
            if (isNotification)
                fd.SendBulletin(httpContext, intUserId, string.Join(",", listTo), "", "", "工作待办理：" + strRunName, "/flow/list/get?id=" + longRunId, "0", DateTime.Now.ToString(), (int)longRunId, "", "");
            if (isWorkflowNoticeCreateUser)
                NotifyCreateUser(httpContext, fd, intUserId, longRunId, "工作已转交：" + strRunName);
            // People already in listTo are left out here, so the next handlers are not notified
            // twice.
            if (isWorkflowNoticeAllUser)
                fd.SendBulletin(httpContext, intUserId, string.Join(",", WorkflowCore.PassUser(longRunId).Rows.Cast<DataRow>().Select(dr => Convert.ToString(dr["user_id"])).Except(listTo)), "", "",
                    "工作已转交：" + strRunName, "/flow/list/get?id=" + longRunId, "0", DateTime.Now.ToString(), (int)longRunId, "", "");
        }

        /// <summary>
        /// 通知工作的创建人（strTitle 为通知的标题）
        /// </summary>
        public static void NotifyCreateUser(HttpContext httpContext, FlowData fd, int intUserId, long longRunId, string strTitle)
        {
            // Reads the first creator row, so CreateUser must return at least one row or the
            // indexing throws.
            fd.SendBulletin(httpContext, intUserId, Convert.ToString(WorkflowCore.CreateUser(longRunId).Rows[0]["user_id"]), "", "", strTitle, "/flow/list/get?id=" + longRunId, "0", DateTime.Now.ToString(), (int)longRunId, "", "");
        }
    }
}
