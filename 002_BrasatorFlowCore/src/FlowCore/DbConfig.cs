using System;
using Microsoft.Extensions.Configuration;

namespace FlowCore
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DbDataType
    {
        SqlServer,
        PostgreSQL,
        MySQL
    }

    /// <summary>
    /// 数据库配置：由启动程序传入配置，读取 DbType 与 ConnectionStrings:Default
    /// </summary>
    public static class DbConfig
    {
        private static IConfiguration configuration;

        /// <summary>
        /// 启动时传入应用配置
        /// </summary>
        public static void Configure(IConfiguration config)
        {
            configuration = config;
        }

        /// <summary>
        /// 应用配置（库内读取其它设置时使用）
        /// </summary>
        public static IConfiguration Configuration
        {
            get
            {
                return configuration;
            }
        }

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                return configuration?.GetConnectionString("Default");
            }
        }

        /// <summary>
        /// 数据库类型（设置 DbType，缺省为 PostgreSQL）
        /// </summary>
        public static DbDataType GetDbDataType()
        {
            string dbType = configuration?["DbType"];
            return string.IsNullOrEmpty(dbType) ? DbDataType.PostgreSQL : Enum.Parse<DbDataType>(dbType, true);
        }
    }
}
