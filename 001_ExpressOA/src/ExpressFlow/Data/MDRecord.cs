/*
 * Base for records read through MDDatabase: a subclass gives its SQL in Source, and Load copies a
 * DataRow into public members by reflection. Matching is by name without regard to case, with type
 * conversion done per member.
 */
using System.Reflection;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 经 MDDatabase 读取的记录：Source 为其查询（列名即字段名，id 列为编号），读出的列按名称写入同名的字段或属性
    /// </summary>
    public abstract class MDRecord
    {
        /// <summary>
        /// 记录的查询（须有 id 列）
        /// </summary>
        protected internal abstract string Source { get; }

        /// <summary>
        /// 把一行写入同名（不分大小写）的字段或属性
        /// </summary>
        protected internal virtual void Load(DataRow row)
        {
            // Case is ignored, so a column "ID" fills a field "id".
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            foreach (DataColumn column in row.Table.Columns)
            {
                object value = row[column] == DBNull.Value ? null : row[column];
                // Fields are tried before properties; read-only properties are skipped.
                if (GetType().GetField(column.ColumnName, flags) is FieldInfo field)
                {
                    field.SetValue(this, Convert(value, field.FieldType));
                }
                else if (GetType().GetProperty(column.ColumnName, flags) is PropertyInfo property && property.CanWrite)
                {
                    property.SetValue(this, Convert(value, property.PropertyType));
                }
            }
        }

        private static object Convert(object value, Type type)
        {
            if (value == null)
            {
                // DBNull becomes the type's default: 0 for int, null for reference and nullable
                // types.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            // A nullable target converts to its underlying type, so a long column can fill an int
            // field; a value that cannot convert throws.
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
        }
    }
}
