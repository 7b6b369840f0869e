/*
 * Converts loosely typed values, such as database cells, into strings and integers, and cuts
 * strings to length, returning an empty string or zero instead of throwing. CInt goes through
 * CStr, so null and DBNull both parse as empty text and yield 0.
 */
namespace ExpressOA.Common
{
    /// <summary>
    /// 值转换
    /// </summary>
    public static class MyValue
    {
        /// <summary>
        /// 转为字符串，null 与 DBNull 为空
        /// </summary>
        public static string CStr(object value)
        {
            return value == null || value is DBNull ? "" : value.ToString();
        }

        /// <summary>
        /// 转为整数，不能转换时为 0
        /// </summary>
        public static int CInt(object value)
        {
            if (value is int intValue)
                return intValue;
            // Parsing as decimal accepts "12.7", which the cast truncates to 12. A value beyond
            // the int range, such as "3000000000", gives 0 instead of overflowing.
            return decimal.TryParse(CStr(value), out decimal decValue) && decValue >= int.MinValue && decValue <= int.MaxValue ? (int)decValue : 0;
        }

        /// <summary>
        /// 是否全为数字（空字符串为否）
        /// </summary>
        public static bool AllDigit(string value)
        {
            return !string.IsNullOrEmpty(value) && value.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// 左取 length 个字符
        /// </summary>
        public static string Left(string value, int length)
        {
            if (string.IsNullOrEmpty(value) || length <= 0)
                return "";
            return value.Length <= length ? value : value.Substring(0, length);
        }
    }
}
