/*
 * Runs SQL on a DbCommand whose parameters the caller has already filled in, and escapes LIKE
 * wildcards.
 */
using System.Data.Common;

namespace ExpressOA.Code.Misc
{
    /// <summary>
    /// 在页面准备好的命令上执行 SQL
    /// </summary>
    public static class SQLUtilities
    {
        /// <summary>
        /// 以命令已有的参数执行语句；连接未打开时打开
        /// </summary>
        public static int ExecuteSQLDbEntity(string strSql, DbCommand dbCommand)
        {
            // Opens the connection only if needed and leaves it open; CommandText is overwritten,
            // while the command's parameters are kept.
            if (dbCommand.Connection.State != ConnectionState.Open)
                dbCommand.Connection.Open();
            dbCommand.CommandText = strSql;
            return dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// LIKE 条件中的通配符按原字符查找
        /// </summary>
        public static string ReplaceSqlMeta(string strValue)
        {
            // Backslash is doubled first so the escapes added for % and _ are not doubled again,
            // e.g. 50%_a becomes 50\%\_a.
            return (strValue ?? "").Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }
    }
}
