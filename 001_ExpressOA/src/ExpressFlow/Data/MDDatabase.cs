/*
 * Reads MDRecord types by wrapping their Source query in a subquery, optionally filtered by id and
 * ordered by id, and always limited to one row. Single fills the given record through Load, Exists
 * only tests whether a row came back, and Update saves a key value as a system parameter.
 */
using Brasator.FlowCore.Data;
using ExpressOA.Pages.users;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单记录（MDRecord）与键值（DBKeyValue）的读写
    /// </summary>
    public partial class MDDatabase
    {
        /// <summary>
        /// 读出第一条符合条件的记录写入 record；没有时返回 false
        /// </summary>
        public bool Single<T>(T record, Func<MDQuery, MDQuery> query) where T : MDRecord
        {
            // A fresh MDQuery is built on each call, and the caller's function sets its
            // conditions.
            DataTable dtb = Select(record, query(new MDQuery()));
            if (dtb.Rows.Count == 0)
            {
                return false;
            }
            // Only the first row is loaded; columns with no matching field or property are
            // ignored.
            record.Load(dtb.Rows[0]);
            return true;
        }

        /// <summary>
        /// 有无符合条件的记录
        /// </summary>
        public bool Exists<T>(Func<MDQuery, MDQuery> query) where T : MDRecord, new()
        {
            // Because Select adds LIMIT 1, at most one row is fetched to answer this.
            return Select(new T(), query(new MDQuery())).Rows.Count > 0;
        }

        /// <summary>
        /// 保存键值（系统参数 org_sys_para）
        /// </summary>
        public void Update(DBKeyValue dbKeyValue)
        {
            SysParaDao.SetPara(dbKeyValue.Key, dbKeyValue.KeyValue);
        }

        private static DataTable Select(MDRecord record, MDQuery query)
        {
            // With WhereId(5) the SQL gets "WHERE CAST(r.id AS varchar(100)) = @id" with "5";
            // without an id there is no WHERE, and without OrderById the query sets no row order.
            string strSql = "SELECT * FROM (" + record.Source + ") r" + (query.Id == null ? "" : " WHERE CAST(r.id AS varchar(100)) = @id")
                + (query.IsOrderById ? " ORDER BY r.id" : "") + " LIMIT 1";
            // @id is always sent, even when the SQL has no WHERE; a null id is sent as an empty
            // string.
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, strSql,
                new SqlParameter("@id", Convert.ToString(query.Id ?? ""))).Tables[0];
        }
    }
}
