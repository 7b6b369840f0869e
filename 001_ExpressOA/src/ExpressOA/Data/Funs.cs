/*
 * Exposes one shared FunsDatabase through Funs.DB. Each of its calls runs a text query on
 * DbConfig.ConnectionString through SqlHelper, binding args by position, and ExecuteScalar turns
 * DBNull into null.
 */
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Data
{
    /// <summary>
    /// 公用函数
    /// </summary>
    public static class Funs
    {
        /// <summary>
        /// 数据库访问
        /// </summary>
        public static FunsDatabase DB { get; } = new FunsDatabase();
    }

    /// <summary>
    /// 数据库访问：SQL 经 SqlHelper 在配置的数据库上执行；@0、@1 … 依次取 args 中的值
    /// </summary>
    public class FunsDatabase
    {
        private static SqlParameter[] Params(object[] args)
        {
            // Each value is named by its position, so ToDataTable(sql, 5, "x") binds @0 = 5 and @1
            // = "x"; a null value becomes DBNull.
            return (args ?? Array.Empty<object>()).Select((value, index) => new SqlParameter("@" + index, value ?? DBNull.Value)).ToArray();
        }

        public DataTable GetDataTable(string sql)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql).Tables[0];
        }

        public DataTable ToDataTable(string sql, params object[] args)
        {
            // Only the first result set is returned. The SQL must produce at least one, since
            // Tables[0] on a DataSet with no tables throws.
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, Params(args)).Tables[0];
        }

        /// <summary>
        /// 结果集（第一个表名为 "Table"）
        /// </summary>
        public DataSet GetDataSet(string sql)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql);
        }

        public object ExecuteScalar(string sql, params object[] args)
        {
            object value = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, sql, Params(args));
            return value == DBNull.Value ? null : value;
        }
    }
}
