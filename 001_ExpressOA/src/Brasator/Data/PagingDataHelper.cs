/*
 * Cuts one page of rows out of a DataTable and keeps only the listed columns, spelled the way the
 * table spells them.
 */
namespace Brasator.Data
{
    /// <summary>
    /// DataTable 分页
    /// </summary>
    public static class PagingDataHelper
    {
        /// <summary>
        /// 第 pageIndex 页（从 1 起）的 pageSize 行，只含 columnList 所列的列（逗号分隔，不分大小写）
        /// </summary>
        public static DataTable PagingDataTable(ref DataTable dtbAll, int pageIndex, int pageSize, string columnList)
        {
            // A ref parameter cannot be used inside a lambda, so the table is copied to this local
            // first.
            DataTable dtbSource = dtbAll;
            string[] arrColumn = columnList.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(column => dtbSource.Columns[column]?.ColumnName ?? column).ToArray();
            DataTable dtbPage = dtbAll.Clone();
            // Page numbers below 1 act as page 1. For example, pageIndex 3 with pageSize 20 skips
            // 40 rows and takes rows 41 to 60.
            foreach (DataRow row in dtbAll.AsEnumerable().Skip(Math.Max(pageIndex - 1, 0) * pageSize).Take(pageSize))
            {
                dtbPage.ImportRow(row);
            }
            return new DataView(dtbPage).ToTable(false, arrColumn);
        }
    }
}
