/*
 * Builds a sheet's attachment download links, checking access through the current request. Team
 * sheets need group membership and return their single attachment set. Plan sheets need the plan
 * to be visible to the current user and return links for each of its attachment ids. Anything else
 * yields an empty string.
 */
using System.Security.Claims;
using Brasator.FlowCore.Office;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 单据的附件
    /// </summary>
    public class CaseAttachment
    {
        /// <summary>
        /// 单据的附件列表（每个文件一个下载链接）：计划为其附件与共享区域的文件，只给看得到该计划的当前用户；团队为团队的文件，同时允许其打开这些文件
        /// </summary>
        public static string ReadAttachment(string sheet, long id)
        {
            HttpContext httpContext = ExpressOA.Code.Context.HttpContext;
            // 团队为其文件（org_team.attachment_id），只给团队的成员
            if (sheet == "Team" && httpContext != null && RequestPermission.isInWorkflowGroup(id, httpContext))
            {
                return ExpressOA.Base.Attachment.Display(Convert.ToString(ExpressOA.Base.CommonBusiness.SelectDataRow("SELECT attachment_id FROM org_team WHERE id=" + id)?["attachment_id"]));
            }
            if (sheet != "Plan" || httpContext == null || OfficePlanDao.SelectByPlanId(id, httpContext.User.Identity?.Name ?? "").Rows.Count == 0)
            {
                return "";
            }
            // Distinct keeps an attachment id shared by several plan files from being shown twice.
            return string.Concat(PlanFileDao.SelectAllByPlanId(id).Rows.Cast<DataRow>().Select(dr => Convert.ToString(dr["attachment_id"])).Distinct()
                .Select(ExpressOA.Base.Attachment.Display));
        }
    }
}
