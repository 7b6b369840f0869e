/*
 * Holds one row of values keyed by column name without regard to case. Every listed column starts
 * as DBNull, reading an unknown column also gives DBNull, and the setter adds new columns freely.
 */
namespace ExpressOA.Base
{
    /// <summary>
    /// 简单数据行：按列名读写（列名不分大小写），未赋值的列为 DBNull
    /// </summary>
    public class SimDataRow
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public SimDataRow(IEnumerable<string> columnNames)
        {
            foreach (string columnName in columnNames)
            {
                // Names that differ only in case collapse into one entry.
                _values[columnName] = DBNull.Value;
            }
        }

        public object this[string columnName]
        {
            get
            {
                return _values.TryGetValue(columnName, out object value) ? value : DBNull.Value;
            }
            set
            {
                _values[columnName] = value;
            }
        }
    }
}
