namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 工作流的数据库连接与交流表名
    /// </summary>
    public static class workflow_bridge
    {
        /// <summary>
        /// 数据库连接字符串（设置 ConnectionStrings:Default）
        /// </summary>
        public static string Conn => global::FlowCore.DbConfig.ConnectionString;

        /// <summary>
        /// 日志数据库连接字符串（同一数据库）
        /// </summary>
        public static string Conn_Log => global::FlowCore.DbConfig.ConnectionString;

        /// <summary>
        /// 交流表
        /// </summary>
        public enum TABLE_NAME
        {
            xa_Forums
        }
    }
}
