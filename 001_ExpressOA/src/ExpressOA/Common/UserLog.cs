/*
 * Writes one FLOW entry to the system log for a user action, either through AddLog or, at the end
 * of a using block, through Dispose. The isWritten flag makes Dispose skip the write once AddLog
 * has run.
 */
using System.Security.Claims;
using Brasator.FlowCore;
using FlowCore;

namespace ExpressOA.Common
{
    /// <summary>
    /// 用户操作日志（org_log，日志类型 FLOW）：AddLog 或 Dispose 时写入一条，内容为 OpId 与 Content（或 ContentParm）
    /// </summary>
    public class UserLog : IDisposable
    {
        private readonly HttpContext httpContext;
        private bool isWritten;

        public UserLog(HttpContext httpContext)
        {
            this.httpContext = httpContext;
        }

        /// <summary>
        /// 操作（FLOW_DELETE、FLOW_CALL_BACK……）
        /// </summary>
        public string OpId { get; set; }

        public string ContentParm { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// 操作人（org_user.id）；为 0 时为当前用户
        /// </summary>
        public int YUserId { get; set; }

        public void AddLog()
        {
            isWritten = true;
            // When YUserId is set, the login name is read from org_user. Otherwise it comes from
            // the NameIdentifier claim of the current user. If neither yields a name, an empty
            // name is logged.
            string strLoginId = YUserId > 0
                ? Convert.ToString(Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, "SELECT user_id FROM org_user WHERE id = @id",
                    new Microsoft.Data.SqlClient.SqlParameter("@id", YUserId)))
                : httpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier);
            SysLogger.Log(strLoginId ?? "", "FLOW", (OpId + " " + (string.IsNullOrEmpty(Content) ? ContentParm : Content)).Trim());
        }

        public void Dispose()
        {
            if (!isWritten)
                AddLog();
        }
    }
}
