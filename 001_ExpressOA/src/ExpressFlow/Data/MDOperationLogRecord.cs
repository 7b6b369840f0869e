/*
 * Holds one operation log entry that MDDatabase.Create serialises whole with Json.NET as the
 * content of an org_log row, so the property names become the JSON keys and every property, set or
 * not, appears in the log.
 */
namespace ExpressFlow.Data
{
    /// <summary>
    /// 一条操作日志（写入系统日志 org_log，日志类型 ESignature，内容为本记录的 JSON）
    /// </summary>
    public class MDOperationLogRecord
    {
        /// <summary>
        /// 操作人（登录帐号）
        /// </summary>
        public string actor_id { get; set; }

        public string actor_name { get; set; }

        /// <summary>
        /// 操作人的部门
        /// </summary>
        public string actor_team { get; set; }

        public string role_name { get; set; }

        /// <summary>
        /// 操作（如 view_sign、save_sign）
        /// </summary>
        public string operation_type { get; set; }

        public string operation_id { get; set; }

        public string change_info { get; set; }

        public string node_id { get; set; }

        public string operation_ip { get; set; }

        public string browser_type { get; set; }

        public string operation_version { get; set; }

        /// <summary>
        /// 附加信息（JSON）
        /// </summary>
        public string other_info { get; set; }

        /// <summary>
        /// Create does not fill this in; left unset, it is logged as DateTime.MinValue.
        /// </summary>
        public DateTime operation_time { get; set; }
    }
}
