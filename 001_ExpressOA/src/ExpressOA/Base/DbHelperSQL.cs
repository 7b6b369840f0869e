/*
 * Runs page-built SQL through SqlHelper on the default connection and shapes results for older
 * pages: a DataSet, a yes/no answer from the first scalar, or the first row as a SimDataRow. It
 * also joins non-empty strings with commas.
 */
using Brasator.FlowCore.Data;
using FlowCore;

namespace ExpressOA.Base
{
    /// <summary>
    /// 旧版页面的数据库访问：SQL 由页面拼成，经 SqlHelper 在配置的数据库上执行
    /// </summary>
    public static class DbHelperSQL
    {
        public static DataSet Query(string strSql)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, strSql);
        }

        /// <summary>
        /// 查询有结果：第一行第一列不是 NULL、0 或 false
        /// </summary>
        public static bool Exists(string strSql)
        {
            object value = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, strSql);
            // The first value counts as false when it is null, DBNull, or prints as "0", "False"
            // or "". A count of 0 gives false, but a decimal 0.00 prints as "0.00" and counts as
            // true.
            return value != null && value != DBNull.Value && Convert.ToString(value) is not ("0" or "False" or "");
        }

        /// <summary>
        /// 第一行（没有记录时各列为 NULL）
        /// </summary>
        public static SimDataRow GetDataRow(string strSql)
        {
            DataTable table = Query(strSql).Tables[0];
            // The row gets every column name, and values are copied into it only when a row
            // exists.
            SimDataRow row = new SimDataRow(table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
            if (table.Rows.Count > 0)
            {
                foreach (DataColumn column in table.Columns)
                {
                    row[column.ColumnName] = table.Rows[0][column];
                }
            }
            return row;
        }

        /// <summary>
        /// 数组连成逗号分隔的字符串（去掉空项）
        /// </summary>
        public static string getArrString(string[] arrValue)
        {
            // A null array gives "". Null and empty items are skipped, so {"a", "", "b"} gives
            // "a,b".
            return string.Join(",", (arrValue ?? Array.Empty<string>()).Where(value => !string.IsNullOrEmpty(value)));
        }
    }
}
