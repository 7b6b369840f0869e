/*
 * Gives the meeting pages table access. The page supplies raw condition and column-list text,
 * while table and column names must pass a letters, digits and underscore check. Insert and update
 * values are never inlined: Params looks up each column's type in a per-process cache filled from
 * information_schema and turns each string into a typed parameter, @p0, @p1 and so on, in
 * dictionary order. Execute wraps UPDATE and DELETE in a counting CTE, so callers learn whether
 * any row was touched. Failures come back as false, with the message in an out parameter.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Code
{
    /// <summary>
    /// 会议管理页的表访问：条件（where 片段）由页面拼成，新增、修改的值按列的类型转换后经参数传入，
    /// 经 SqlHelper 在配置的数据库上执行。出错时返回 false，错误信息由 out 参数带回。
    /// </summary>
    public class Db : IDisposable
    {
        /// <summary>
        /// 各表（视图）的列类型，按小写表名缓存
        /// </summary>
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> ColumnTypes = new();

        private static DataTable Query(string strSql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, strSql, parameters).Tables[0];
        }

        /// <summary>
        /// 表名、列名只能是字母、数字与下划线（不加引号，按数据库规则折为小写）
        /// </summary>
        private static string Name(string strName)
        {
            // Examples: cms_post passes; cms-post, a name with a space or quote, and an empty or
            // null name throw ArgumentException, which UpdateData and AddData_Identity turn into a
            // false result.
            if (string.IsNullOrEmpty(strName) || !strName.All(c => char.IsAsciiLetterOrDigit(c) || c == '_'))
            {
                throw new ArgumentException("Invalid name: " + strName);
            }
            return strName;
        }

        private static string Where(string strWhere)
        {
            // Example: "  where id = 3 " becomes " WHERE id = 3". Only a leading where followed by
            // a space is stripped, and a blank condition gives no clause, so UPDATE and DELETE
            // then reach every row.
            strWhere = (strWhere ?? "").Trim();
            if (strWhere.StartsWith("where ", StringComparison.OrdinalIgnoreCase))
            {
                strWhere = strWhere.Substring(6).Trim();
            }
            return strWhere == "" ? "" : " WHERE " + strWhere;
        }

        private static Dictionary<string, string> GetColumnTypes(string strTable)
        {
            // Table and column names are matched case-insensitively. An unknown table caches an
            // empty map, so all its values go as text. The map stays for the life of the process,
            // so later column changes are not seen, and GetOrAdd may run the query more than once
            // on concurrent first use.
            return ColumnTypes.GetOrAdd(strTable.ToLowerInvariant(), table => Query("SELECT column_name, data_type FROM information_schema.columns WHERE lower(table_name) = @table_name",
                new SqlParameter("@table_name", table)).Rows.Cast<DataRow>().ToDictionary(row => Convert.ToString(row["column_name"]).ToLowerInvariant(), row => Convert.ToString(row["data_type"])));
        }

        /// <summary>
        /// 按列的类型把字符串值做成参数：数字、日期、时刻与是否列的空值为 NULL
        /// </summary>
        private static SqlParameter Param(string strName, string strColumn, string strValue, Dictionary<string, string> types)
        {
            // A column missing from the map falls back to text, so its value passes through
            // unchanged.
            string strType = types.TryGetValue(strColumn.ToLowerInvariant(), out string type) ? type : "text";
            bool isEmpty = string.IsNullOrWhiteSpace(strValue);
            switch (strType)
            {
                case "smallint":
                case "integer":
                case "bigint":
                    // Example: " 12 " on an integer column becomes 12, an empty or blank value
                    // becomes NULL, and "abc" throws FormatException.
                    return new SqlParameter(strName, SqlDbType.BigInt) { Value = isEmpty ? DBNull.Value : long.Parse(strValue.Trim(), CultureInfo.InvariantCulture) };
                case "numeric":
                case "real":
                case "double precision":
                    return new SqlParameter(strName, SqlDbType.Decimal) { Value = isEmpty ? DBNull.Value : decimal.Parse(strValue.Trim(), CultureInfo.InvariantCulture) };
                case "boolean":
                    // Trace: "1" is true before any parse, "0" is rewritten to false, "True"
                    // parses as true, and anything else, such as "yes", throws FormatException.
                    return new SqlParameter(strName, SqlDbType.Bit) { Value = isEmpty ? DBNull.Value : strValue.Trim() == "1" || bool.Parse(strValue.Trim() == "0" ? "false" : strValue.Trim()) };
                case "date":
                    // Unlike the numeric cases, this parses with the current culture and then
                    // drops any time part.
                    return new SqlParameter(strName, SqlDbType.Date) { Value = isEmpty ? DBNull.Value : DateTime.Parse(strValue).Date };
                case "time without time zone":
                    return new SqlParameter(strName, SqlDbType.Time) { Value = isEmpty ? DBNull.Value : TimeSpan.Parse(strValue.Trim(), CultureInfo.InvariantCulture) };
                case "timestamp without time zone":
                    return new SqlParameter(strName, SqlDbType.DateTime2) { Value = isEmpty ? DBNull.Value : DateTime.Parse(strValue) };
                default:
                    // Text keeps empty and blank strings as they are; only null becomes NULL.
                    return new SqlParameter(strName, SqlDbType.NVarChar) { Value = (object)strValue ?? DBNull.Value };
            }
        }

        private static SqlParameter[] Params(StringStringDictionary dic, string strTable)
        {
            Dictionary<string, string> types = GetColumnTypes(strTable);
            // Parameter numbers follow the enumeration order of dic. UpdateData and
            // AddData_Identity number their column lists from the same order, so @p0 always pairs
            // with the first key.
            return dic.Select((item, index) => Param("@p" + index, item.Key, item.Value, types)).ToArray();
        }

        /// <summary>
        /// 取数据：strFields 为列（以逗号分隔），strWhere 为条件
        /// </summary>
        public DataTable GetData(string strWhere, string strFields, string strTable)
        {
            return Query("SELECT " + strFields + " FROM " + Name(strTable) + Where(strWhere));
        }

        /// <summary>
        /// 取数据：strField 在前，其后为 strFields 中的列
        /// </summary>
        public DataTable GetData(string strWhere, string strFields, string strField, string strTable)
        {
            // Example: strField id with strFields "title, room" gives SELECT id, title, room.
            return Query("SELECT " + strField + ", " + strFields + " FROM " + Name(strTable) + Where(strWhere));
        }

        /// <summary>
        /// 取第一行；条件可带 where；没有时为 null
        /// </summary>
        public DataRow GetDataRow(string strWhere, string strFields, string strTable)
        {
            DataTable dtb = Query("SELECT " + strFields + " FROM " + Name(strTable) + Where(strWhere));
            return dtb.Rows.Count > 0 ? dtb.Rows[0] : null;
        }

        /// <summary>
        /// 修改符合条件的行；有行被修改时为 true
        /// </summary>
        public bool UpdateData(StringStringDictionary dic, string strWhere, string strTable, out string strMessage)
        {
            try
            {
                // An empty dictionary leaves nothing after SET; the database rejects that, and
                // Execute reports it as false.
                string strSet = string.Join(", ", dic.Keys.Select((key, index) => Name(key) + " = @p" + index));
                return Execute("UPDATE " + Name(strTable) + " SET " + strSet + Where(strWhere), out strMessage, Params(dic, strTable));
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                strMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 修改符合条件的行，strSet 为 “列 = 值” 片段；有行被修改时为 true
        /// </summary>
        public bool UpdateData(string strSet, string strWhere, string strTable, out string strMessage)
        {
            return Execute("UPDATE " + Name(strTable) + " SET " + strSet + Where(strWhere), out strMessage);
        }

        /// <summary>
        /// 新增一行；成功时为 true
        /// </summary>
        public bool AddData(StringStringDictionary dic, string strTable)
        {
            // The new id and the message are both discarded; only success is returned.
            return AddData_Identity(dic, strTable, out long lngId, out string strMessage);
        }

        /// <summary>
        /// 新增一行，id 为新行的编号（列 Id）；成功时为 true
        /// </summary>
        public bool AddData_Identity<T>(StringStringDictionary dic, string strTable, out T id, out string strMessage)
        {
            // id stays at its default whenever false is returned.
            id = default;
            try
            {
                string strColumns = string.Join(", ", dic.Keys.Select(Name));
                string strValues = string.Join(", ", dic.Keys.Select((key, index) => "@p" + index));
                object value = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                    "INSERT INTO " + Name(strTable) + " (" + strColumns + ") VALUES (" + strValues + ") RETURNING id", Params(dic, strTable));
                // Example: with T as int, a returned id of 15 becomes 15; the table needs an id
                // column for RETURNING id.
                id = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                strMessage = "";
                return true;
            }
            catch (Exception ex) when (ex is System.Data.Common.DbException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                strMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 删除符合条件的行；有行被删除时为 true
        /// </summary>
        public bool DelData(string strWhere, string strTable, out string strMessage)
        {
            return Execute("DELETE FROM " + Name(strTable) + Where(strWhere), out strMessage);
        }

        /// <summary>
        /// 执行修改或删除，统计影响的行数
        /// </summary>
        private static bool Execute(string strSql, out string strMessage, params SqlParameter[] parameters)
        {
            try
            {
                // The statement runs inside a CTE with RETURNING 1, so the count equals the
                // affected rows. A DELETE of 3 rows gives 3 and true, while 0 gives false with "No
                // rows affected.". This relies on the database accepting data-modifying statements
                // inside WITH.
                long lngCount = Convert.ToInt64(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                    "WITH x AS (" + strSql + " RETURNING 1) SELECT count(*) FROM x", parameters));
                strMessage = lngCount > 0 ? "" : "No rows affected.";
                return lngCount > 0;
            }
            catch (System.Data.Common.DbException ex)
            {
                strMessage = ex.Message;
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
