/*
 * Renders a progress bar, reports the attachment size limit, and returns a file id. Before
 * returning the id, it grants the current account access to the file when the user is in the
 * plan's workflow group or team, or is a company or department manager.
 */
using System.Security.Claims;
using Brasator.FlowCore.Office;
using VDMS.Workflow.Library;

namespace ExpressOA.Pages.office.plan
{
    /// <summary>
    /// 计划共享区域（页面的另一半）
    /// </summary>
    public partial class fileModel
    {
        /// <summary>
        /// 完成进度条
        /// </summary>
        public string MakePercentImage(int completedPercent)
        {
            return Global.MakeProgressBar(completedPercent.ToString(), completedPercent == 100);
        }

        /// <summary>
        /// 一个附件的最大M数
        /// </summary>
        public string GetMaxAttachmentSize()
        {
            return (GetLongAttachmentSize() / 1024.0 / 1024).ToString();
        }

        /// <summary>
        /// 一个附件的最大Byte数
        /// </summary>
        public long GetLongAttachmentSize()
        {
            return ExpressOA.Base.Sys.GetSys().fattachmaxsize;
        }

        /// <summary>
        /// 文件所在的案卷（附件编号）；计划的成员、团队成员与管理者由此可以打开其中的文件
        /// </summary>
        public string GetPath(string id)
        {
            // Access is recorded as a side effect of rendering the path. A user who passes none of
            // the four checks still gets the id back, but nothing is added to OfficeFileAccessId.
            if (RequestPermission.isInWorkflowGroup(intPlanId, HttpContext) || RequestPermission.isInTeam(intPlanId, HttpContext)
                || RequestPermission.isCompanyManager(HttpContext) || RequestPermission.isDepartmentManager(HttpContext))
            {
                // Access is keyed by the login account from the NameIdentifier claim, not by the
                // numeric Name claim.
                OfficeFileAccessId.Add(User.FindFirstValue(ClaimTypes.NameIdentifier), id);
            }
            return id;
        }
    }
}
