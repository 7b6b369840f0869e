/*
 * Builds the plan's progress log as HTML table rows and renders a completion progress bar. The log
 * rows are built only for users for whom OfficePlanDao returns the plan.
 */
using System.Net;
using Brasator.FlowCore.Office;
using VDMS.Workflow.Library;

namespace ExpressOA.Pages.office.plan
{
    /// <summary>
    /// 计划内容（页面的另一半）
    /// </summary>
    public partial class contentModel
    {
        /// <summary>
        /// 完成进度条
        /// </summary>
        public string MakePercentImage(int completedPercent)
        {
            // The completed style is requested only at exactly 100.
            return Global.MakeProgressBar(completedPercent.ToString(), completedPercent == 100);
        }

        /// <summary>
        /// 计划的进度流转：每条日志一行（时间、写日志人、进度、内容），看得到该计划的用户才有
        /// </summary>
        public string GetWorkflow(long planId)
        {
            // No row for this plan and the current user name means no access, so an empty string
            // is returned instead of any log rows.
            if (OfficePlanDao.SelectByPlanId(planId, User.Identity?.Name ?? "").Rows.Count == 0)
            {
                return "";
            }
            string strResult = "";
            foreach (DataRow dr in PlanLogDao.SelectAllByPlanId(planId).Rows)
            {
                // Each text cell is HTML-encoded; the log content is first passed through
                // HtmlToFopChinese and is then encoded.
                strResult += "<tr><td>" + BaseBusinessLogic.FormatDate(Convert.ToDateTime(dr["log_time"])) + "</td><td>" + WebUtility.HtmlEncode(Convert.ToString(dr["log_user_name"]))
                    + "</td><td>" + WebUtility.HtmlEncode(Convert.ToString(dr["progress"])) + "%</td><td>" + WebUtility.HtmlEncode(HtmlConvert.HtmlToFopChinese(Convert.ToString(dr["log_content"])))
                    + "</td></tr>";
            }
            return strResult;
        }
    }
}
