/*
 * Converts loose text, objects and DataRow cells into ints, longs, bools and strings, returning 0,
 * false or an empty string instead of throwing. It also runs a parameterized query into a list of
 * column-name dictionaries. The object and DataRow overloads pass through AsString or
 * Convert.ToString before reaching the string parsers, so every conversion shares the same
 * fallback rules.
 */
using System.Data.Common;
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口使用的转换：文本/对象转数字、布尔与文本（不能转换时为 0/false/空串），DataRow 的列，查询结果
    /// </summary>
    public static class FlowApiExtensions
    {
        public static int AsInt(this string value)
        {
            return int.TryParse(value, out int result) ? result : 0;
        }

        public static int AsInt(this object value)
        {
            // Goes through Convert.ToString, so null becomes an empty string and parses to 0. A
            // boxed 3.7 gives "3.7", which int.TryParse rejects, so the result is also 0.
            return Convert.ToString(value).AsInt();
        }

        public static long AsLong(this string value)
        {
            return long.TryParse(value, out long result) ? result : 0;
        }

        public static bool AsBool(this string value)
        {
            // "true" and "false" are accepted in any letter case; otherwise only the exact text
            // "1" counts as true, and "0", "yes" and null give false.
            return bool.TryParse(value, out bool result) ? result : value == "1";
        }

        public static string AsString(this object value)
        {
            // DBNull from database cells is treated like null, so empty columns read as an empty
            // string.
            return value == null || value == DBNull.Value ? "" : Convert.ToString(value);
        }

        public static string AsString(this DataRow row, string column)
        {
            // A null row or an absent column gives an empty string instead of an exception, so
            // AsInt(row, column) on an absent column yields 0.
            return row == null || !row.Table.Columns.Contains(column) ? "" : row[column].AsString();
        }

        /// <summary>
        /// 第一列
        /// </summary>
        public static int AsInt(this DataRow row)
        {
            // A DBNull first cell converts to an empty string and therefore to 0.
            return row == null ? 0 : row[0].AsInt();
        }

        public static int AsInt(this DataRow row, string column)
        {
            return row.AsString(column).AsInt();
        }

        public static long ToInteger(this long value)
        {
            return value;
        }

        public static List<T> ToQueryList<T>(this IQueryable<T> query)
        {
            return query.ToList();
        }

        public static string AsString(this FormCollection form, string name)
        {
            return form[name].ToString();
        }

        /// <summary>
        /// 执行查询（参数名 -> 值），各行为列名 -> 值
        /// </summary>
        public static QueryJsonResult QuerySqlToJsonObject(this DbConnection connection, string sql, Dictionary<string, object> parameters)
        {
            // The connection is opened only when it is not already open and is left open
            // afterwards, so closing it stays with the caller.
            if (connection.State != ConnectionState.Open)
                connection.Open();
            using DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (KeyValuePair<string, object> item in parameters)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = item.Key;
                // Null values are sent as DBNull, the ADO.NET marker for SQL NULL.
                parameter.Value = item.Value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            QueryJsonResult result = new QueryJsonResult();
            using DbDataReader reader = command.ExecuteReader();
            while (reader.Read())
                result.JData.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(i => reader.GetName(i), i => reader.GetValue(i), StringComparer.OrdinalIgnoreCase));
            return result;
        }
    }

    /// <summary>
    /// 查询结果的行
    /// </summary>
    public class QueryJsonResult
    {
        public List<Dictionary<string, object>> JData { get; } = new List<Dictionary<string, object>>();

        public int Count()
        {
            return JData.Count;
        }
    }
}
