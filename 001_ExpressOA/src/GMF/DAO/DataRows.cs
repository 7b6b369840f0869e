/*
 * Turns each DataTable row into a dictionary from column name to value, with DBNull mapped to
 * null, so callers get plain lists instead of DataRow objects.
 */
namespace GMF.DAO
{
    /// <summary>
    /// 查询结果转为列表：每行一个“列名 → 值”字典（空值为 null）
    /// </summary>
    internal static class DataRows
    {
        public static List<Dictionary<string, object>> ToList(DataTable dtb)
        {
            return dtb.Rows.Cast<DataRow>()
                .Select(dr => dtb.Columns.Cast<DataColumn>().ToDictionary(dc => dc.ColumnName, dc => dr[dc] == DBNull.Value ? null : dr[dc]))
                .ToList();
        }
    }
}
