/*
 * Carries the current user id, admin flag and page parameters for a team page, together with the
 * connection string its queries use. On PostgreSQL the search path is extended so that unqualified
 * table names resolve in eb before public.
 */
using System.Text.RegularExpressions;
using Brasator.FlowCore.Data;
using FlowCore;

namespace ExpressOA.Data
{
    /// <summary>
    /// 团队页面的数据库客户端：当前用户与连接（PostgreSQL 时先查找 schema eb，再查找 public）
    /// </summary>
    public class EBClient : IDisposable
    {
        public EBClient(long userId)
        {
            UserId = userId;
            ConnectionString = DbConfig.GetDbDataType() == DbDataType.PostgreSQL ? DbConfig.ConnectionString.TrimEnd(';') + ";Search Path=eb,public" : DbConfig.ConnectionString;
        }

        /// <summary>
        /// 当前用户（org_user.id）
        /// </summary>
        public long UserId { get; }

        public string ConnectionString { get; }

        public bool IsAdmin { get; set; }

        /// <summary>
        /// 页面设定的参数（监控邮箱、存储状态……）
        /// </summary>
        public Dictionary<string, string> Parameters { get; } = new();

        /// <summary>
        /// 表的下一个编号（当前最大编号加一）
        /// </summary>
        public long EB_NextId(string strTable, bool isIdColumn)
        {
            // Only plain identifiers pass this check, because the table name is concatenated into
            // the SQL. An empty table yields 1 through coalesce, and a table whose largest id is
            // 41 yields 42.
            if (!Regex.IsMatch(strTable, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                throw new ArgumentException("Invalid table name.", nameof(strTable));
            }
            return Convert.ToInt64(SqlHelper.ExecuteScalar(ConnectionString, CommandType.Text, "SELECT coalesce(max(id), 0) + 1 FROM " + strTable));
        }

        public void Dispose()
        {
            Parameters.Clear();
        }
    }
}
