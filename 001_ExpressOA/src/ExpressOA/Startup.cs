using FlowCore;

namespace ExpressOA
{
    /// <summary>
    /// 启动时确定的系统信息
    /// </summary>
    public static class Startup
    {
        /// <summary>
        /// 数据库类型：1 SQL Server，2 PostgreSQL，3 MySQL（设置 DbType）
        /// </summary>
        public static string DataBaseType
        {
            get
            {
                return ((int)DbConfig.GetDbDataType() + 1).ToString();
            }
        }
    }
}
