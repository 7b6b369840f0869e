namespace ExpressBase.Common.Data.CoreMySqlDatabase
{
    /// <summary>
    /// 管理页的参数组装
    /// </summary>
    public static class MysqlDatabaseHelper
    {
        /// <summary>
        /// 把参数收成数组，供 MySqlHelper 各方法使用
        /// </summary>
        public static DbParameter[] MakeDbParam(params DbParameter[] p)
        {
            return p;
        }
    }
}
