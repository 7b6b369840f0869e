/*
 * Runs a raw SQL string on the configured connection and returns the first cell as text, with a
 * null result turned into an empty string.
 */
using FlowCore;

namespace ExpressOA.Common
{
    /// <summary>
    /// 旧版页面的简单查询（经 Brasator.FlowCore.Data.SqlHelper 在配置的数据库上执行）
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// 第一行第一列的值；没有记录为空字符串
        /// </summary>
        public static string GetValue(string sql)
        {
            return Convert.ToString(Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, sql)) ?? "";
        }
    }
}
