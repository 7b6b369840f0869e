/*
 * Notifies users about plan changes and new comments by inserting rows into org_notification.
 * SendMailPlan and SendMailCommentPlan each load the plan through the SAContentWeek function, then
 * build a short message and a link. They pass a comma-joined id list to Notify, which looks up
 * each recipient and writes one row per user. Result turns the notified names into an HTML notice.
 * A plan the function does not return produces an empty string and no notifications.
 */
using System.Net;
using System.Security.Claims;
using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 计划的通知：写入收件人的消息（表 org_notification，消息页 /init/notifications 读取）
    /// </summary>
    public static class MailClass
    {
        /// <summary>
        /// 给用户（以逗号分隔的 org_user.id，发送人本人除外）各写一条消息；返回收到消息的用户姓名
        /// </summary>
        private static List<string> Notify(IEnumerable<string> userIds, string strContent, string strUrl, long lngRelatedId, HttpContext httpContext)
        {
            // strFromId, the numeric id, keeps the sender out of the recipients, while
            // strFromLogin, the login claim, is what the row stores as sender.
            string strFromId = httpContext.User.Identity?.Name ?? "";
            string strFromLogin = httpContext.User.FindFirstValue(ClaimTypes.NameIdentifier) ?? "";
            HostConfig hostConfig = new HostConfig(httpContext);
            List<string> listNames = new List<string>();
            // Ids are trimmed, blanks dropped and duplicates removed: "5, 7,,5,9" with sender 9
            // notifies 5 and 7 once each.
            foreach (string strUserId in userIds.Select(x => x.Trim()).Where(x => x != "" && x != strFromId).Distinct())
            {
                // CONCAT(u.id, '') compares the id as text, so the string id is passed without
                // conversion.
                DataTable dtbUser = SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                    "SELECT u.user_id, u.user_name, u.email, d.dept_name FROM org_user u LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE CONCAT(u.id, '') = @id",
                    new SqlParameter("@id", strUserId) { DbType = DbType.String }).Tables[0];
                if (dtbUser.Rows.Count == 0)
                {
                    // Unknown ids are skipped and do not appear in the returned names.
                    continue;
                }
                DataRow drUser = dtbUser.Rows[0];
                // The same text fills notification_content and notification_zh_content; the type
                // is fixed as 'plan' and the time comes from the database's now().
                SqlHelper.ExecuteNonQuery(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                    "INSERT INTO org_notification (from_user_id, from_user_name, from_dept_name, to_user_id, to_user_name, to_dept_name, to_email," +
                    " notification_type, notification_content, notification_zh_content, notification_time, notification_url, related_id)" +
                    " VALUES (@from_user_id, @from_user_name, @from_dept_name, @to_user_id, @to_user_name, @to_dept_name, @to_email, 'plan', @content, @content, now(), @url, @related_id)",
                    new SqlParameter("@from_user_id", strFromLogin), new SqlParameter("@from_user_name", hostConfig.UserName), new SqlParameter("@from_dept_name", hostConfig.DeptName),
                    new SqlParameter("@to_user_id", Convert.ToString(drUser["user_id"])), new SqlParameter("@to_user_name", Convert.ToString(drUser["user_name"])),
                    new SqlParameter("@to_dept_name", Convert.ToString(drUser["dept_name"])), new SqlParameter("@to_email", Convert.ToString(drUser["email"])),
                    new SqlParameter("@content", strContent), new SqlParameter("@url", strUrl), new SqlParameter("@related_id", lngRelatedId));
                listNames.Add(Convert.ToString(drUser["user_name"]));
            }
            return listNames;
        }

        private static string Result(List<string> listNames)
        {
            // Names are HTML-encoded because the notice is returned as markup; no recipients gives
            // an empty string.
            return listNames.Count == 0 ? "" : "<div class=\"success\">已通知：" + WebUtility.HtmlEncode(string.Join(",", listNames)) + "</div>";
        }

        private static string Shorten(string strText)
        {
            // Converted to plain text first, so tags do not count toward the 200-character limit.
            strText = HtmlConvert.HtmlToFopChinese(strText);
            // Example: a 250-character text keeps its first 200 characters followed by "…"; 200
            // characters or fewer stay as they are.
            return strText.Length > 200 ? strText.Substring(0, 200) + "…" : strText;
        }

        /// <summary>
        /// 计划修改后通知其负责人、参与人与主管
        /// </summary>
        public static string SendMailPlan(string sheet, long planId, string toId, string partIds, string mgrIds, string content, HttpContext httpContext, HttpRequest request)
        {
            DataTable dtbPlan = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAContentWeek", new IDataParameter[] { DBMySQL.MakeParam("Id", DbType.Int64, 0, planId) }, "ContentWeek");
            if (dtbPlan.Rows.Count == 0)
            {
                return "";
            }
            string strContent = "计划 " + HtmlConvert.HtmlToFopChinese(Convert.ToString(dtbPlan.Rows[0]["Name"])) + " 已由 " + new HostConfig(httpContext).UserName + " 修改：" + Shorten(content);
            // Empty toId, partIds or mgrIds only add empty entries, which Notify drops; the link
            // points to the plan's content page.
            return Result(Notify((toId + "," + partIds + "," + mgrIds).Split(','), strContent, request.PathBase + "/office/plan/content?id=" + planId, planId, httpContext));
        }

        /// <summary>
        /// 计划有新评论时通知其创建人、负责人、参与人与主管
        /// </summary>
        public static string SendMailCommentPlan(long planId, string content, HttpContext httpContext, HttpRequest request)
        {
            DataTable dtbPlan = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAContentWeek", new IDataParameter[] { DBMySQL.MakeParam("Id", DbType.Int64, 0, planId) }, "ContentWeek");
            if (dtbPlan.Rows.Count == 0)
            {
                return "";
            }
            DataRow dr = dtbPlan.Rows[0];
            string strContent = new HostConfig(httpContext).UserName + " 评论了计划 " + HtmlConvert.HtmlToFopChinese(Convert.ToString(dr["Name"])) + "：" + Shorten(content);
            // DBNull columns concatenate as empty and are dropped by Notify. The link carries the
            // request's guid query value, URL-encoded, so recipients open the same discussion
            // item.
            return Result(Notify((dr["CreateUserId"] + "," + dr["ToId"] + "," + dr["ParticipatorId"] + "," + dr["ManagerId"]).Split(','), strContent,
                request.PathBase + "/office/plan/comment?id=" + planId + "&guid=" + WebUtility.UrlEncode(request.Query["guid"].ToString()), planId, httpContext));
        }
    }
}
