/*
 * Passes the SQL text unchanged to CommonBusiness.SelectDataTable and returns its table.
 */
namespace ExpressOA.Code
{
    /// <summary>
    /// 附件存储的查询
    /// </summary>
    public static class StoreHelper
    {
        public static DataTable RunSqlDataTable(string strSql)
        {
            return CommonBusiness.SelectDataTable(strSql);
        }
    }
}
