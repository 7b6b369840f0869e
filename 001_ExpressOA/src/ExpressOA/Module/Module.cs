using FlowCore;

namespace ExpressOA.Module
{
    /// <summary>
    /// 旧版模块的数据表读取
    /// </summary>
    public static class Module
    {
        /// <summary>
        /// 最近一次 UfDataTable 读取的数据
        /// </summary>
        public static DataTable dtbSource { get; private set; } = new DataTable();

        /// <summary>
        /// 读取数据到 dtbSource（table 为表名），返回行数
        /// </summary>
        public static int UfDataTable(string table, string sql)
        {
            dtbSource = Brasator.FlowCore.Data.SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql).Tables[0];
            dtbSource.TableName = table;
            return dtbSource.Rows.Count;
        }
    }
}
