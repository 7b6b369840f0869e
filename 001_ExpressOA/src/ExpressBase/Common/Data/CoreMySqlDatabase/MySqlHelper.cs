/*
 * Adapts the admin pages' database calls to SqlHelper. Each method forwards the connection string,
 * command type and SQL, and converts the pages' DbParameter array to SqlParameter objects through
 * ToSqlParameters, ToDbType and ToValue. GetFunctionDetails instead queries eb_functions itself
 * and returns an HTML table fragment.
 */
using System.Text;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Primitives;

namespace ExpressBase.Common.Data.CoreMySqlDatabase
{
    /// <summary>
    /// 管理页（部门、菜单、日志）的数据库访问：转给 Brasator.FlowCore.Data.SqlHelper 执行
    /// </summary>
    public static class MySqlHelper
    {
        public static object ExecuteScalar(string conStr, CommandType commandType, string sql)
        {
            return SqlHelper.ExecuteScalar(conStr, commandType, sql);
        }

        public static object ExecuteScalar(string conStr, CommandType commandType, string sql, DbParameter[] p)
        {
            return SqlHelper.ExecuteScalar(conStr, commandType, sql, ToSqlParameters(p));
        }

        /// <summary>
        /// 执行并取数据集；一次执行多条语句时每条语句一个表
        /// </summary>
        public static DataSet ExecuteDataSet(string conStr, CommandType commandType, string sql)
        {
            return SqlHelper.ExecuteDataset(conStr, commandType, sql);
        }

        public static DataSet ExecuteDataSet(string conStr, CommandType commandType, string sql, DbParameter[] p)
        {
            return SqlHelper.ExecuteDataset(conStr, commandType, sql, ToSqlParameters(p));
        }

        /// <summary>
        /// 执行语句；SqlHelper 不报告影响行数，返回 -1
        /// </summary>
        public static int ExecuteNonQuery(string conStr, CommandType commandType, string sql, DbParameter[] p)
        {
            SqlHelper.ExecuteNonQuery(conStr, commandType, sql, ToSqlParameters(p));
            // -1 is returned regardless of the statement's effect, so it says nothing about how
            // many rows changed.
            return -1;
        }

        /// <summary>
        /// 取第一行第一列的整数值；无结果为 0
        /// </summary>
        public static int ExecuteScalarInt(string conStr, CommandType commandType, string sql, DbParameter[] p)
        {
            object value = ExecuteScalar(conStr, commandType, sql, p);
            // Null or DBNull gives 0. Anything else goes through Convert.ToInt32, so a long 42 or
            // the string "42" gives 42, and non-numeric text throws.
            return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
        }

        /// <summary>
        /// 全部功能的列表模板：每个功能一行，行首为 @@FUNCLIST@@，由页面换成行首的单元格
        /// </summary>
        public static object GetFunctionDetails()
        {
            DataTable dtbFunc = SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, "SELECT id, name, code, url FROM eb_functions ORDER BY id").Tables[0];
            StringBuilder sbFunc = new StringBuilder("<table>");
            foreach (DataRow dr in dtbFunc.Rows)
            {
                // Each row starts with the marker instead of <tr><td>. Name, code and url are
                // HTML-encoded, so angle brackets in stored text show as text.
                sbFunc.Append("@@FUNCLIST@@ " + HtmlEncoder.Default.Encode(Convert.ToString(dr["name"])) + "</td><td>" + HtmlEncoder.Default.Encode(Convert.ToString(dr["code"]))
                    + "</td><td>" + HtmlEncoder.Default.Encode(Convert.ToString(dr["url"])) + "</td></tr>");
            }
            return sbFunc.Append("</table>").ToString();
        }

        /// <summary>
        /// 转成 SqlHelper 的参数：值按声明的类型转换，空值（数字、日期、布尔）为 DBNull
        /// </summary>
        private static SqlParameter[] ToSqlParameters(DbParameter[] p)
        {
            // A null array stays null. Each name gains an "@" prefix, so "dept_id" becomes
            // "@dept_id" to match the SQL text.
            return p?.Select(x => new SqlParameter { ParameterName = "@" + x.ParameterName, DbType = ToDbType(x.DbType), Value = ToValue(x.DbType, x.Value) }).ToArray();
        }

        private static DbType ToDbType(EbDbTypes type)
        {
            switch (type)
            {
                case EbDbTypes.Int32: return DbType.Int32;
                case EbDbTypes.Date: return DbType.DateTime2;
                case EbDbTypes.Boolean: return DbType.Boolean;
                // String, and any value outside the three cases above, maps to DbType.String.
                default: return DbType.String;
            }
        }

        private static object ToValue(EbDbTypes type, object value)
        {
            // Form values arrive as StringValues and are flattened first, with multiple values
            // joined by commas.
            if (value is StringValues formValue)
                value = formValue.ToString();
            // For Int32, Date and Boolean, an empty string counts as null, so "" becomes DBNull
            // instead of failing in Convert. For String, "" stays "".
            if (value == null || value is DBNull || (type != EbDbTypes.String && value is string s && s.Length == 0))
                return DBNull.Value;
            switch (type)
            {
                case EbDbTypes.Int32: return Convert.ToInt32(value);
                // Convert.ToDateTime parses strings with the current culture; text it cannot parse
                // throws FormatException.
                case EbDbTypes.Date: return Convert.ToDateTime(value);
                case EbDbTypes.Boolean: return Convert.ToBoolean(value);
                default: return Convert.ToString(value);
            }
        }
    }
}
