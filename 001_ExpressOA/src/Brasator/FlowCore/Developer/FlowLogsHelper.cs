/*
 * Serializes flow log objects to JSON and inserts each one as a FLOW row in org_log.
 */
namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 流程任务日志写入系统日志 org_log（类型 FLOW，备注为 JSON）
    /// </summary>
    public static class FlowLogsHelper
    {
        public static Task WriteLog(Flow_Task_Log log)
        {
            Write(null, System.Text.Json.JsonSerializer.Serialize(log));
            return Task.CompletedTask;
        }

        internal static void Write(string userId, string remark)
        {
            // A null userId is stored as a database NULL, and both WriteLog and
            // FlowHelper.writeSystemLog pass null.
            Brasator.FlowCore.Data.SqlHelper.ExecuteNonQuery(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_log (user_id, log_type, remark) VALUES (@user_id, 'FLOW', @remark)",
                new Microsoft.Data.SqlClient.SqlParameter("@user_id", (object)userId ?? DBNull.Value), new Microsoft.Data.SqlClient.SqlParameter("@remark", remark));
        }
    }
}
