/*
 * Converts loosely typed database and form values to strings and ints. Every value-reading
 * overload goes through the trimmed ParseToString, so null, DBNull and whitespace all count as
 * empty.
 */
namespace ExpressOA.EliteBase.Extensions
{
    /// <summary>
    /// 值的转换：null、DBNull 与无法转换的值取缺省值
    /// </summary>
    public static class ParseExtensions
    {
        /// <summary>
        /// 转为字符串（null、DBNull 为空串）
        /// </summary>
        public static string ParseToString(this object obj)
        {
            // Trims the result, so "  12 " gives "12".
            return obj == null || obj == DBNull.Value ? "" : Convert.ToString(obj).Trim();
        }

        /// <summary>
        /// 转为字符串，空时取 defaultValue
        /// </summary>
        public static string ParseToString(this object obj, string defaultValue)
        {
            string value = obj.ParseToString();
            // Because the value is trimmed first, whitespace-only input also yields defaultValue.
            return value == "" ? defaultValue : value;
        }

        /// <summary>
        /// 转为整数，无法转换时取 defaultValue
        /// </summary>
        public static int ParseToInt(this object obj, int defaultValue)
        {
            // " 42 " gives 42, while "4.2", "" or a number above int.MaxValue gives defaultValue.
            return int.TryParse(obj.ParseToString(), out int value) ? value : defaultValue;
        }

        /// <summary>
        /// 表的行数（null 为 0）
        /// </summary>
        public static int ParseToInt(this System.Data.DataTable dtb)
        {
            return dtb?.Rows.Count ?? 0;
        }

        /// <summary>
        /// 长整数转为整数，超出范围时为 0
        /// </summary>
        public static int ParseToInt(this long value)
        {
            // 3000000000 is outside the int range and gives 0 rather than a wrapped value.
            return value >= int.MinValue && value <= int.MaxValue ? (int)value : 0;
        }

        /// <summary>
        /// 流程中显示的时间格式 yyyy-MM-dd HH:mm:ss
        /// </summary>
        public static string ToDateTimeWFFormatString(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
