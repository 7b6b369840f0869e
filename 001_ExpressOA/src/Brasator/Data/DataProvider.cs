/*
 * Runs a scalar query against the configured connection string and turns a database NULL into a C#
 * null, so callers test only one empty value.
 */
using Brasator.FlowCore.Data;
using FlowCore;

namespace Brasator.Data
{
    /// <summary>
    /// 数据库访问（配置的数据库）
    /// </summary>
    public static class DataProvider
    {
        /// <summary>
        /// 第一行第一列；没有记录或为 NULL 时为 null
        /// </summary>
        public static object ExecuteScalar(CommandType commandType, string commandText)
        {
            object value = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, commandType, commandText);
            return value == DBNull.Value ? null : value;
        }
    }
}
