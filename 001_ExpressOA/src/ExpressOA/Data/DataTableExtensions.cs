/*
 * Builds a DataTable from any sequence by reflection, one column per public property.
 */
namespace ExpressOA.Data
{
    /// <summary>
    /// 查询结果转 DataTable
    /// </summary>
    public static class DataTableExtensions
    {
        /// <summary>
        /// 每个公共属性一列（可空类型取其基础类型），每项一行
        /// </summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> items)
        {
            DataTable dtb = new();
            var properties = typeof(T).GetProperties();
            foreach (var property in properties)
            {
                dtb.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            }
            foreach (T item in items)
            {
                // Values follow the same property order as the columns. Null property values
                // become DBNull, because DataTable rows cannot hold null.
                dtb.Rows.Add(properties.Select(property => property.GetValue(item) ?? DBNull.Value).ToArray());
            }
            return dtb;
        }
    }
}
