using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;
using DbConfig = global::FlowCore.DbConfig;
using DbDataType = global::FlowCore.DbDataType;

namespace ExpressOA.Base
{
    /// <summary>
    /// 办公模块公用数据方法（经 SqlHelper 执行页面拼好的 SQL）
    /// </summary>
    public static class CommonBusiness
    {
        /// <summary>
        /// SQL 中的当前时间（页面直接拼入语句）
        /// </summary>
        public const string DbTime = "CURRENT_TIMESTAMP";

        /// <summary>
        /// 连接字符串：名称为空时用缺省连接
        /// </summary>
        private static string ConnectionString(string strConnection)
        {
            return string.IsNullOrEmpty(strConnection) ? DbConfig.ConnectionString : DbConfig.Configuration.GetConnectionString(strConnection) ?? DbConfig.ConnectionString;
        }

        public static DataTable SelectDataTable(string strSql)
        {
            return SelectDataTable(strSql, "");
        }

        public static DataTable SelectDataTable(string strSql, string strConnection)
        {
            return SqlHelper.ExecuteDataset(ConnectionString(strConnection), CommandType.Text, strSql).Tables[0];
        }

        /// <summary>
        /// 分页：lngRemaining 为本页起（含本页）剩余的行数，取其中前 lngPageSize 行
        /// </summary>
        public static DataTable SelectDataTable(long lngRemaining, long lngPageSize, string strSql, string strConnection)
        {
            DataTable dtbAll = SelectDataTable(strSql, strConnection);
            DataTable dtbPage = dtbAll.Clone();
            long lngStart = Math.Max(0, dtbAll.Rows.Count - lngRemaining);
            for (long i = lngStart; i < dtbAll.Rows.Count && i < lngStart + Math.Min(lngPageSize, lngRemaining); i++)
            {
                dtbPage.ImportRow(dtbAll.Rows[(int)i]);
            }
            return dtbPage;
        }

        /// <summary>
        /// 用户的内容列表（JSON 数组，键名取 strColumns）：intId 大于 0 时只取该条，isCreator 时只取本人所建
        /// </summary>
        public static void GatMessageList(int intId, string strUserId, string strColumns, string strTable, string strIdColumn, string strContentColumn, bool isCreator, ref string strResult, ref long lngCount)
        {
            string strSql = "SELECT " + strIdColumn + ", " + strContentColumn + " FROM " + strTable + " WHERE 1 = 1";
            List<SqlParameter> parameters = new();
            if (isCreator)
            {
                strSql += " AND creator = @creator";
                parameters.Add(new SqlParameter("@creator", long.TryParse(strUserId, out long lngUserId) ? lngUserId : 0L));
            }
            if (intId > 0)
            {
                strSql += " AND " + strIdColumn + " = @id";
                parameters.Add(new SqlParameter("@id", intId));
            }
            DataTable dtb = SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, strSql + " ORDER BY " + strIdColumn + " DESC", parameters.ToArray()).Tables[0];
            string[] keys = strColumns.Split(',');
            strResult = System.Text.Json.JsonSerializer.Serialize(dtb.Rows.Cast<DataRow>().Select(dr => new Dictionary<string, object> { [keys[0].Trim()] = dr[0], [keys[1].Trim()] = dr[1] == DBNull.Value ? null : dr[1] }));
            lngCount = dtb.Rows.Count;
        }

        /// <summary>
        /// SQL 字符串值转义（单引号）
        /// </summary>
        public static string FilterString(string strValue)
        {
            return (strValue ?? "").Replace("'", "''");
        }

        /// <summary>
        /// 执行插入语句，返回新行编号
        /// </summary>
        public static long ExecuteReturnId(string strSql)
        {
            string strLastId = DbConfig.GetDbDataType() switch { DbDataType.SqlServer => "SCOPE_IDENTITY()", DbDataType.MySQL => "LAST_INSERT_ID()", _ => "lastval()" };
            return Convert.ToInt64(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, strSql.TrimEnd().TrimEnd(';') + "; SELECT " + strLastId));
        }

        public static void Execute(string strSql)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, strSql);
        }
    }
}
