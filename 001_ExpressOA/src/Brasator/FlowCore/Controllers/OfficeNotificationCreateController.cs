/*
 * Creates one pending notice in org_notification for each recipient after OpenWebAPI validates the
 * request. Sender and recipient rows both come from OpenWebAPI.GetUsers. Their user_id, user_name
 * and dept_name columns fill the from and to columns of each insert. The method runs synchronously
 * and answers "01" once every insert has run.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
using Microsoft.Data.SqlClient;
using System.Threading.RateLimiting;

namespace Brasator.FlowCore.Controllers
{
    [ApiController]
    [Route("webapi/v2/office/notification/create")]
    [EnableRateLimiting("webAPI")]
    public class OfficeNotificationCreateController : ControllerBase
    {
        [HttpPost]
        public OfficeNotificationCreateResult Post(OfficeNotificationModel notificationModel)
        {
            // v2 接口（OpenWebAPI 验证密钥与签名）：帐号 UserId 给帐号 ToUserId（逗号分隔）的各用户各发一条待阅通知（表 org_notification）
            DateTime dtStartTime = DateTime.Now;
            string error = "";
            if (!new OpenWebAPI().ValidateRequest(HttpContext, ref error))
            {
                Response.StatusCode = StatusCodes.Status401Unauthorized;
                return new OfficeNotificationCreateResult { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            DataTable dtbUser = OpenWebAPI.GetUsers(notificationModel.UserId);
            DataTable dtbToUsers = OpenWebAPI.GetUsers(notificationModel.ToUserId);
            // The sender account must match exactly one row and at least one recipient must be
            // found. The content must contain non-whitespace text.
            if (dtbUser.Rows.Count != 1 || dtbToUsers.Rows.Count == 0 || string.IsNullOrWhiteSpace(notificationModel.NotificationContent))
            {
                return new OfficeNotificationCreateResult { ReturnCode = "02", ErrorMessage = "UserId, ToUserId and NotificationContent are required.", TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
            }
            // The sender row is read once and reused for every insert.
            DataRow from = dtbUser.Rows[0];
            // Each recipient gets its own ExecuteNonQuery call, e.g. three found accounts give
            // three rows with the same content and sender.
            foreach (DataRow to in dtbToUsers.Rows)
            {
                // Optional values fall back: ToEmail to NULL, NotificationType to "api" and
                // NotificationUrl to an empty string. A WorkflowId of zero or less is stored as
                // NULL. That parameter's type is set to BigInt so the column type is fixed even
                // when the value is DBNull.
                Brasator.FlowCore.Data.SqlHelper.ExecuteNonQuery(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                    "INSERT INTO org_notification (from_user_id, from_user_name, from_dept_name, to_user_id, to_user_name, to_dept_name, to_email, notification_type," +
                    " notification_content, notification_url, workflow_id, extension_flags) VALUES (@from_user_id, @from_user_name, @from_dept_name, @to_user_id, @to_user_name," +
                    " @to_dept_name, @to_email, @notification_type, @notification_content, @notification_url, @workflow_id, @extension_flags)",
                    new SqlParameter("@from_user_id", from["user_id"]), new SqlParameter("@from_user_name", from["user_name"]), new SqlParameter("@from_dept_name", from["dept_name"]),
                    new SqlParameter("@to_user_id", to["user_id"]), new SqlParameter("@to_user_name", to["user_name"]), new SqlParameter("@to_dept_name", to["dept_name"]),
                    new SqlParameter("@to_email", (object)notificationModel.ToEmail ?? DBNull.Value), new SqlParameter("@notification_type", (object)notificationModel.NotificationType ?? "api"),
                    new SqlParameter("@notification_content", notificationModel.NotificationContent), new SqlParameter("@notification_url", (object)notificationModel.NotificationUrl ?? ""),
                    new SqlParameter("@workflow_id", notificationModel.WorkflowId > 0 ? notificationModel.WorkflowId : DBNull.Value) { SqlDbType = SqlDbType.BigInt },
                    new SqlParameter("@extension_flags", notificationModel.ExtensionFlags));
            }
            // The response carries no row count, only the fact that the inserts ran.
            return new OfficeNotificationCreateResult { ReturnCode = "01", ErrorMessage = "", TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
        }
    }
}
