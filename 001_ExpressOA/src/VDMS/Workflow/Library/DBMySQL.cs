/*
 * Wraps database function and procedure calls for SqlHelper. MakeParam converts each value to its
 * declared type and names it with a single leading @. RunProcedureDT and RunProcedureNone build
 * the SQL text from the routine name and the parameter names in array order. The array must
 * therefore follow the routine's argument order.
 */
using System.Globalization;
using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 存储过程调用：过程名为 schema.sql 中的 PostgreSQL 函数（返回表）与过程，经 Brasator.FlowCore.Data.SqlHelper 执行
    /// </summary>
    public static class DBMySQL
    {
        /// <summary>
        /// 数据库连接字符串（设置 ConnectionStrings:Default）
        /// </summary>
        public static string Conn => global::FlowCore.DbConfig.ConnectionString;

        /// <summary>
        /// 参数：值按声明的类型转换（数字、日期、布尔）；size 不用
        /// </summary>
        public static IDataParameter MakeParam(string name, DbType dbType, int size, object value)
        {
            // null and DBNull both become DBNull.Value. Invariant culture parses "1.5" as a
            // decimal on any server, and an unconvertible value throws here, before any database
            // call.
            object objValue = value == null || value is DBNull ? DBNull.Value : dbType switch
            {
                DbType.Int64 => Convert.ToInt64(value, CultureInfo.InvariantCulture),
                DbType.Int32 => Convert.ToInt32(value, CultureInfo.InvariantCulture),
                DbType.Int16 => Convert.ToInt16(value, CultureInfo.InvariantCulture),
                DbType.Decimal => Convert.ToDecimal(value, CultureInfo.InvariantCulture),
                DbType.Boolean => Convert.ToBoolean(value, CultureInfo.InvariantCulture),
                DbType.DateTime or DbType.DateTime2 or DbType.Date => Convert.ToDateTime(value, CultureInfo.InvariantCulture),
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)
            };
            // TrimStart keeps a name given as "@Id" from becoming "@@Id"; DateTime is sent as
            // DateTime2.
            return new SqlParameter("@" + name.TrimStart('@'), objValue) { DbType = dbType == DbType.DateTime ? DbType.DateTime2 : dbType };
        }

        /// <summary>
        /// 参数占位（按参数的顺序）
        /// </summary>
        private static string Arguments(IDataParameter[] parameters)
        {
            // Example: parameters @Id and @Year give "@Id, @Year"; a null or empty array gives an
            // empty list, so the call reads "name()".
            return string.Join(", ", (parameters ?? Array.Empty<IDataParameter>()).Select(p => p.ParameterName));
        }

        private static SqlParameter[] SqlParameters(IDataParameter[] parameters)
        {
            // Each parameter must be a SqlParameter, as MakeParam produces; any other
            // IDataParameter makes Cast throw.
            return (parameters ?? Array.Empty<IDataParameter>()).Cast<SqlParameter>().ToArray();
        }

        /// <summary>
        /// 执行返回表的过程（SELECT * FROM 过程名(参数…)）
        /// </summary>
        public static DataTable RunProcedureDT(string conn, string procName, IDataParameter[] parameters, string tableName)
        {
            // Only the first result table is returned, renamed to tableName.
            DataTable dtb = SqlHelper.ExecuteDataset(conn, CommandType.Text, "SELECT * FROM " + procName + "(" + Arguments(parameters) + ")", SqlParameters(parameters)).Tables[0];
            dtb.TableName = tableName;
            return dtb;
        }

        /// <summary>
        /// 执行不返回结果的过程（CALL 过程名(参数…)）
        /// </summary>
        public static void RunProcedureNone(string conn, string procName, IDataParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(conn, CommandType.Text, "CALL " + procName + "(" + Arguments(parameters) + ")", SqlParameters(parameters));
        }
    }
}
