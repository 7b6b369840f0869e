/*
 * Runs article queries on the connection from Base.Common.InitConnectString and returns either the
 * first table or a count.
 */
using Brasator.FlowCore.Data;

namespace ExpressOA.Business
{
    /// <summary>
    /// 文章（规章制度）查询：页面拼好的 SQL 经 SqlHelper 执行
    /// </summary>
    public class doCmsPost
    {
        /// <summary>
        /// Returns the first result set of the given SQL.
        /// </summary>
        public DataTable getDataTable(string strSql)
        {
            // The connection string is fetched anew on each call.
            return SqlHelper.ExecuteDataset(Base.Common.InitConnectString(), CommandType.Text, strSql).Tables[0];
        }

        /// <summary>
        /// 计数语句的结果
        /// </summary>
        public long getRecordCount(string strSql)
        {
            // When ExecuteScalar returns null, for example when there is no row, the count is 0.
            return Convert.ToInt64(SqlHelper.ExecuteScalar(Base.Common.InitConnectString(), CommandType.Text, strSql) ?? 0L);
        }
    }
}
