/*
 * Runs parameterized text SQL for the article pages through SqlHelper, using the connection string
 * from Base.Common.InitConnectString on each call. Callers pass AdoParameter lists, which ToArray
 * unwraps into SqlParameter arrays. ExecuteScalar converts the raw scalar to T, ExecuteDataTable
 * returns only the first result table, and ExecuteNonQuery discards the affected-row count.
 */
using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Models
{
    /// <summary>
    /// 文章页面的数据库访问：参数化 SQL 经 SqlHelper 在应用数据库上执行。
    /// 每条语句执行后即提交，SqlTransactionCommit 无需再做什么。
    /// </summary>
    public class AdoHelper
    {
        private static SqlParameter[] ToArray(List<AdoParameter> parameters)
        {
            // A null list becomes an empty array, so statements without parameters still run.
            return parameters?.Select(p => p.Parameter).ToArray() ?? [];
        }

        /// <summary>
        /// 第一行第一列；没有记录或为空值时返回类型缺省值
        /// </summary>
        public T ExecuteScalar<T>(string sql, List<AdoParameter> parameters)
        {
            object value = SqlHelper.ExecuteScalar(Base.Common.InitConnectString(), CommandType.Text, sql, ToArray(parameters));
            if (value == null || value == DBNull.Value)
                return default;
            // Nullable types are unwrapped so that an int? request converts with the int rule; a
            // bigint 5 asked for as int? becomes ChangeType(5, int) and is then cast to int?.
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Strings go through Convert.ToString because ChangeType needs IConvertible, which a
            // value such as a Guid lacks.
            return (T)(type == typeof(string) ? Convert.ToString(value) : Convert.ChangeType(value, type));
        }

        /// <summary>
        /// 查询结果表
        /// </summary>
        public DataTable ExecuteDataTable(string sql, List<AdoParameter> parameters)
        {
            // Only Tables[0] is returned, and any further result sets the SQL produces are
            // dropped.
            return SqlHelper.ExecuteDataset(Base.Common.InitConnectString(), CommandType.Text, sql, ToArray(parameters)).Tables[0];
        }

        /// <summary>
        /// 执行语句
        /// </summary>
        public void ExecuteNonQuery(string sql, List<AdoParameter> parameters)
        {
            SqlHelper.ExecuteNonQuery(Base.Common.InitConnectString(), CommandType.Text, sql, ToArray(parameters));
        }

        /// <summary>
        /// 提交事务：语句已逐条提交
        /// </summary>
        public void SqlTransactionCommit()
        {
        }
    }
}
