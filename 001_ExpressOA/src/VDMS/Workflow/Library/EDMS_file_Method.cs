/*
 * Handles a sheet's shared files and its workflow log. AddToDB moves files uploaded under a
 * temporary id into the sheet's case folder. It first checks that the target guid is this sheet's
 * own, then that the user is in its workflow or team or is a manager. Once those ids are valid,
 * the temporary upload is cleared on both the denied and the moved path. UpdateTempFlow writes a
 * log entry naming the responsible users, participants and managers.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 单据的案卷（共享区域）与工作流
    /// </summary>
    public static class EDMS_file_Method
    {
        /// <summary>
        /// 把当前用户上传到临时编号下的文件放入单据的共享区域（guid 为其案卷编号，见 workflow_interface.GetGuid）；
        /// 其他 guid（评论）的文件已由 Forum.Transfer 转入。单据的工作流成员、所在团队成员与管理者才能追加。返回提示，没有文件时为空字符串
        /// </summary>
        public static string AddToDB(string tempGuid, string guid, string sheetName, string sheetId, HttpContext httpContext)
        {
            // These failures return quietly without clearing the upload: a guid that is not this
            // sheet's case id, a non-numeric sheet id, or a non-numeric user name.
            if (string.IsNullOrEmpty(tempGuid) || guid != new workflow_interface().GetGuid(sheetName, sheetId) || !long.TryParse(sheetId, out long lngId)
                || !long.TryParse(httpContext.User.Identity?.Name, out long lngUserId))
            {
                return "";
            }
            ExpressOA.Base.Attachment attachment = new ExpressOA.Base.Attachment();
            if (!RequestPermission.isInWorkflowGroup(lngId, httpContext) && !RequestPermission.isInTeam(lngId, httpContext)
                && !RequestPermission.isCompanyManager(httpContext) && !RequestPermission.isDepartmentManager(httpContext))
            {
                attachment.clear(sheetName.ToLowerInvariant(), tempGuid);
                return "<div class=\"error\">您没有此权限！</div>";
            }
            List<SelectListItem> listAttachment = new List<SelectListItem>();
            // listAttachment collects the moved files and its count is the number reported; a
            // non-null strError means the move failed.
            attachment.MoveAttachment(sheetName.ToLowerInvariant(), tempGuid, guid, lngUserId, listAttachment, out string strError, out string strSize);
            attachment.clear(sheetName.ToLowerInvariant(), tempGuid);
            if (strError != null)
            {
                // The error is HTML-encoded because the result is inserted into the page as
                // markup.
                return "<div class=\"error\">" + System.Net.WebUtility.HtmlEncode(strError) + "</div>";
            }
            return listAttachment.Count == 0 ? "" : "<div class=\"success\">已追加 " + listAttachment.Count + " 个文件</div>";
        }

        /// <summary>
        /// 更改工作流：计划的负责人、参与人、主管即其工作流成员（已随单据写入），这里记一条操作日志（类型为单据名，操作为传阅说明）
        /// </summary>
        public static void UpdateTempFlow(string sheet, string id, string toId, string partIds, string mgrIds, string note)
        {
            HttpContext httpContext = ExpressOA.Code.Context.HttpContext;
            if (long.TryParse(httpContext?.User.Identity?.Name, out long lngUserId))
            {
                // A group gets its title only if it resolves to names. Example: sheet 12 with only
                // a responsible user logs "12：负责人：<name>" followed by empty parts for the other
                // groups.
                new ExpressOA.Log(lngUserId).Add(sheet, note, id + "：" + GetNames.GetUserNames("负责人", toId) + " " + GetNames.GetUserNames("参与人", partIds) + " "
                    + GetNames.GetUserNames("主管", mgrIds));
            }
        }
    }
}
