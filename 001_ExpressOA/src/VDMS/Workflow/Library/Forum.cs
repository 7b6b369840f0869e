/*
 * Moves or discards comment attachments that were uploaded under a temporary id. Transfer runs
 * after GetSqlForum.InsertForum has stored a comment whose attachment id is that temporary id. It
 * moves the files into the plan area under the same id. Delete clears the upload when posting
 * fails.
 */
using Brasator.FlowCore.Office;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 交流的附件：本次上传到临时编号下的文件转入评论，或在交流失败时清除
    /// </summary>
    public class Forum
    {
        private readonly string _conn;
        private readonly string _connLog;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="conn">数据库连接字符串</param>
        /// <param name="connLog">日志数据库连接字符串</param>
        public Forum(string conn, string connLog)
        {
            _conn = conn;
            _connLog = connLog;
        }

        /// <summary>
        /// 把当前用户上传到临时编号下的文件转入其刚写入的、以该临时编号为附件编号的评论；返回错误信息，成功时为空字符串
        /// </summary>
        public string Transfer(string sheetId, workflow_bridge.TABLE_NAME tableName, string tempGuid)
        {
            HttpContext httpContext = ExpressOA.Code.Context.HttpContext;
            string strUserId = httpContext?.User.Identity?.Name ?? "";
            // The comment lookup acts as the ownership check: a comment by this user carrying this
            // attachment id must exist, or nothing moves and the result is empty. Quotes in
            // tempGuid are doubled for the DataTable filter syntax.
            if (string.IsNullOrEmpty(tempGuid) || !long.TryParse(sheetId, out long lngPlanId) || !long.TryParse(strUserId, out long lngUserId)
                || PlanCommentDao.SelectAllByPlanId(lngPlanId).Select("attachment_id = '" + tempGuid.Replace("'", "''") + "' AND comment_user_id = '" + strUserId + "'").Length == 0)
            {
                return "";
            }
            ExpressOA.Base.Attachment attachment = new ExpressOA.Base.Attachment();
            // Source and target id are the same, so the comment's attachment id keeps pointing at
            // its files; the temporary area is cleared afterwards.
            attachment.MoveAttachment("plan", tempGuid, tempGuid, lngUserId, new List<SelectListItem>(), out string strError, out string strSize);
            attachment.clear("plan", tempGuid);
            return strError ?? "";
        }

        /// <summary>
        /// 交流没有成功：清除本次上传到临时编号下的文件；返回空字符串
        /// </summary>
        public string Delete(string sheetName, string sheetId, string tempGuid)
        {
            new ExpressOA.Base.Attachment().clear((sheetName ?? "").ToLowerInvariant(), tempGuid);
            return "";
        }
    }
}
