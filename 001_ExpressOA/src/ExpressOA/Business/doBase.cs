/*
 * Gives the business classes that inherit it a small set of query helpers on
 * DbConfig.ConnectionString. They return the first result table, the first cell, or the first cell
 * read as a count. Empty or NULL scalar results are mapped to "" and then to 0, so callers do not
 * see null.
 */
using FlowCore;

namespace ExpressOA.Business
{
    /// <summary>
    /// 旧版业务层的数据访问：页面拼成的 SQL 经 Brasator.FlowCore.Data.SqlHelper 在配置的数据库上执行。
    /// doEmail、doContactGroup 等各业务类都由此继承。
    /// </summary>
    public class doBase
    {
        /// <summary>
        /// 查询
        /// </summary>
        public DataTable getDataTable(string strSql)
        {
            // Only the first result set is returned.
            return Brasator.FlowCore.Data.SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, strSql).Tables[0];
        }

        /// <summary>
        /// 带参数的查询（参数名如 @name）
        /// </summary>
        public DataTable getDataTable(string strSql, params Microsoft.Data.SqlClient.SqlParameter[] parameters)
        {
            // Parameters are passed through unchanged to SqlHelper.
            return Brasator.FlowCore.Data.SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, strSql, parameters).Tables[0];
        }

        /// <summary>
        /// 第一行第一列的值；没有记录为空字符串
        /// </summary>
        public object getDataValue(string strSql)
        {
            // A query with no rows or a NULL first cell is turned into "" on the next line.
            object value = Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, strSql);
            // Returns "" rather than null or DBNull, so callers can convert the result to text
            // safely.
            return value == null || value is DBNull ? "" : value;
        }

        /// <summary>
        /// 记录数（SQL 为 count 语句时取其值）
        /// </summary>
        public long getRecordCount(string strSql)
        {
            // Reuses getDataValue, so no rows or NULL both arrive here as "".
            object value = getDataValue(strSql);
            // "" becomes 0, and any other value is converted; a count of 42 gives 42L. A value
            // that is not numeric throws.
            return value is string str && str == "" ? 0 : Convert.ToInt64(value);
        }
    }
}
