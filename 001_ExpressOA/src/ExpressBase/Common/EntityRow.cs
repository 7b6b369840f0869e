/*
 * Wraps DataRow so that lookups by column name tolerate missing columns, and finds the first
 * matching row in a table.
 */
namespace ExpressBase.Common
{
    /// <summary>
    /// 表的一行：按列名取值（没有该列时为 null）
    /// </summary>
    public class EntityRow
    {
        private readonly DataRow dataRow;

        public EntityRow(DataRow dataRow)
        {
            this.dataRow = dataRow;
        }

        /// <summary>
        /// A missing column gives null, but a present column that holds a database null still gives
        /// DBNull.
        /// </summary>
        public object this[string column] => this.dataRow.Table.Columns.Contains(column) ? this.dataRow[column] : null;
    }

    /// <summary>
    /// 表中查找行
    /// </summary>
    public static class EntityRowExtensions
    {
        /// <summary>
        /// 第一个符合条件的行；没有时为 null
        /// </summary>
        public static EntityRow FirstOrDefault(this DataTable dataTable, Func<EntityRow, bool> predicate)
        {
            // A null table or no match gives null. Rows are wrapped lazily, so the scan stops at
            // the first match.
            return dataTable?.Rows.Cast<DataRow>().Select(dataRow => new EntityRow(dataRow)).FirstOrDefault(predicate);
        }
    }
}
