/*
 * Static helpers for the older admin pages. Some read query-string, form and session values and
 * fall back to an empty or default value. Others run SQL built by the page through SqlHelper, on
 * the connection from Base.Common.InitConnectString, fetched anew for each call. RecordsCount and
 * the paged CreateDataTable both wrap the page's SELECT text, so one statement can supply the
 * total and one page.
 */
using Brasator.FlowCore.Data;

namespace ExpressOA.Code
{
    /// <summary>
    /// 旧版管理页面的数据与请求工具：页面拼好的 SQL 经 SqlHelper 在应用数据库上执行
    /// </summary>
    public partial class DataHelper
    {
        private static string Conn
        {
            get { return Base.Common.InitConnectString(); }
        }

        /// <summary>
        /// 是否整数
        /// </summary>
        public static bool String_IsNumber(string strValue)
        {
            // Examples: "12" and "-3" give true; "1.5", an empty string and values beyond the long
            // range give false.
            return long.TryParse(strValue, out _);
        }

        /// <summary>
        /// 查询串参数（不分大小写）；没有时为空字符串
        /// </summary>
        public static string QS(HttpRequest request, string strName)
        {
            // A missing key gives an empty StringValues, whose text is empty; a key sent twice
            // gives its values joined by commas.
            return request.Query[strName].ToString();
        }

        /// <summary>
        /// 表单参数；没有时为空字符串
        /// </summary>
        public static string Request_Form(HttpRequest request, string strName)
        {
            // Reading Form on a request without a form content type throws, so such requests get
            // an empty string instead.
            return request.HasFormContentType ? request.Form[strName].ToString() : "";
        }

        /// <summary>
        /// 执行语句
        /// </summary>
        public static void ExecuteNonQuery(string strSql)
        {
            SqlHelper.ExecuteNonQuery(Conn, CommandType.Text, strSql);
        }

        /// <summary>
        /// 界面文字：没有另行设定的文字，返回原文
        /// </summary>
        public static string GetBaseUiLabels(string strScope, string strKey)
        {
            return strKey;
        }

        /// <summary>
        /// 查询结果的条数
        /// </summary>
        public static long RecordsCount(string strSql)
        {
            // The page SQL becomes a subquery, so it must be a single SELECT without a trailing
            // semicolon.
            return Convert.ToInt64(SqlHelper.ExecuteScalar(Conn, CommandType.Text, "SELECT count(*) FROM (" + strSql + ") t"));
        }

        public static DataTable CreateDataTable(string strSql)
        {
            return SqlHelper.ExecuteDataset(Conn, CommandType.Text, strSql).Tables[0];
        }

        /// <summary>
        /// 从第 intStartRow 行（0 起）起的一页
        /// </summary>
        public static DataTable CreateDataTable(string strSql, long intStartRow, int intPageSize)
        {
            // Bounds are clamped: a start of -5 and a size of 0 become LIMIT 1 OFFSET 0.
            return CreateDataTable(strSql + " LIMIT " + Math.Max(1, intPageSize) + " OFFSET " + Math.Max(0, intStartRow));
        }

        /// <summary>
        /// 表中该列的下一个编号（最大值加一）
        /// </summary>
        public static long getMaxIDTask(string strColumn, string strTable)
        {
            // On an empty table COALESCE turns the NULL maximum into 0, so the first number is 1;
            // a maximum of 41 gives 42.
            return Convert.ToInt64(SqlHelper.ExecuteScalar(Conn, CommandType.Text, "SELECT COALESCE(MAX(" + strColumn + "), 0) + 1 FROM " + strTable));
        }

        /// <summary>
        /// 取用编号
        /// </summary>
        public static long setIDTask(long intId)
        {
            return intId;
        }

        /// <summary>
        /// 会话值；没有时为缺省值
        /// </summary>
        public static object Session_Get(HttpContext httpContext, string strKey, string strDefault)
        {
            return httpContext.Session.GetString(strKey) ?? strDefault;
        }
    }
}
