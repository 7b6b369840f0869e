/*
 * Reads and writes the discussion of a plan. GetOtherForum returns replies to a discussion item.
 * For rows whose plan the user can see, it also lists the comment's file ids and grants that login
 * access to the attachment. InsertForum checks that the user sees the plan, that the target item
 * belongs to it, and that content is present, then stores the comment. The form's temporary upload
 * id is attached only while still unclaimed, for Forum.Transfer to move the files afterwards.
 */
using System.Security.Claims;
using Brasator.FlowCore.Office;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 单据的交流（计划：表 org_plan_comment，经 PlanCommentDao）。交流项的编号：p&lt;日志编号&gt; 为进度日志，t…、c… 为评论
    /// </summary>
    public static class GetSqlForum
    {
        /// <summary>
        /// 对交流项 guid 的回复（PlanCommentDao.SelectReplyByGuid 的各列，加 file_guids：各评论文件的编号，以逗号分隔）；
        /// 当前用户看得到计划时允许其打开这些文件
        /// </summary>
        public static DataTable GetOtherForum(string guid)
        {
            DataTable dtbComment = PlanCommentDao.SelectReplyByGuid(guid ?? "");
            // New column values start as DBNull, which is what rows without visible files keep.
            dtbComment.Columns.Add("file_guids");
            ClaimsPrincipal user = ExpressOA.Code.Context.HttpContext?.User;
            string strUserId = user?.Identity?.Name ?? "", strLoginId = user?.FindFirstValue(ClaimTypes.NameIdentifier) ?? "";
            foreach (DataRow dr in dtbComment.Rows)
            {
                string strAttachmentId = Convert.ToString(dr["attachment_id"]);
                // Rows without an attachment, or whose plan the user cannot see, get no file list
                // and no access grant.
                if (strAttachmentId == "" || OfficePlanDao.SelectByPlanId(Convert.ToInt64(dr["plan_id"]), strUserId).Rows.Count == 0)
                {
                    continue;
                }
                dr["file_guids"] = string.Join(",", OfficeFilesDao.SelectByAttachmentId(strAttachmentId).Rows.Cast<DataRow>().Select(drFile => Convert.ToString(drFile["file_guid"])));
                // Access is granted to the login-name claim, not to the numeric user id used for
                // the visibility check.
                OfficeFileAccessId.Add(strLoginId, strAttachmentId);
            }
            return dtbComment;
        }

        /// <summary>
        /// 交流项 guid 是否属于该计划
        /// </summary>
        private static bool IsItemOf(string guid, long planId, string userId)
        {
            // Example: "p42" is looked up as log 42 and must be exactly one row of this plan. "t…"
            // and "c…" go to the comment table. "px" or any other prefix returns false.
            if (guid.StartsWith('p'))
            {
                DataTable dtbLog = long.TryParse(guid.Substring(1), out long lngLogId) ? PlanLogDao.SelectByLogId(lngLogId, userId) : null;
                return dtbLog != null && dtbLog.Rows.Count == 1 && Convert.ToInt64(dtbLog.Rows[0]["plan_id"]) == planId;
            }
            DataTable dtbComment = guid.StartsWith('t') || guid.StartsWith('c') ? PlanCommentDao.SelectByGuid(guid) : null;
            return dtbComment != null && dtbComment.Rows.Count == 1 && Convert.ToInt64(dtbComment.Rows[0]["plan_id"]) == planId;
        }

        /// <summary>
        /// 写入对交流项 guid 的评论（内容为表单 strCommentContent；附件编号为表单的临时编号 strTempGuid，文件由 Forum.Transfer 转入）。
        /// 看得到该计划的用户才能评论。成功时返回空字符串，否则为错误信息
        /// </summary>
        public static string InsertForum(string sheetId, string sheetName, string guid, HttpContext httpContext)
        {
            string strUserId = httpContext.User.Identity?.Name ?? "";
            // Form fields are read only when the request has a form body; without one, content is
            // empty and is rejected below.
            string strContent = httpContext.Request.HasFormContentType ? httpContext.Request.Form["strCommentContent"].ToString().Trim() : "";
            // Checks run in the order permission, item, content, so a user who cannot see the plan
            // gets no answer about its items.
            if (sheetName != "Plan" || !long.TryParse(sheetId, out long lngPlanId) || OfficePlanDao.SelectByPlanId(lngPlanId, strUserId).Rows.Count == 0)
            {
                return "您没有此权限！";
            }
            if (string.IsNullOrEmpty(guid) || !IsItemOf(guid, lngPlanId, strUserId))
            {
                return "不存在该项目的交流";
            }
            if (strContent == "")
            {
                return "请输入评论内容！";
            }
            // Reached only with non-empty content, which implies a form body, so reading Form here
            // does not throw.
            string strTempGuid = httpContext.Request.Form["strTempGuid"].ToString();
            // The temporary id is attached only if IsFreeFor accepts it for this login and no
            // comment of the plan already uses it, so one upload cannot be bound twice. Otherwise
            // the comment is stored without an attachment.
            bool isAttachment = strTempGuid != "" && ExpressOA.Base.Attachment.IsFreeFor(strTempGuid, httpContext.User.FindFirstValue(ClaimTypes.NameIdentifier))
                && PlanCommentDao.SelectAllByPlanId(lngPlanId).Select("attachment_id = '" + strTempGuid.Replace("'", "''") + "'").Length == 0;
            PlanCommentDao.Insert(new PlanCommentData
            {
                PlanId = lngPlanId, ParentGuid = guid, CommentContent = strContent, AttachmentId = isAttachment ? strTempGuid : null, CommentUserId = strUserId
            });
            return "";
        }
    }
}
