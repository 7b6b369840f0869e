/*
 * Formats date strings and numbers with the invariant culture, so the output does not change with
 * the server's regional settings.
 */
using System.Globalization;

namespace ExpressOA.Base
{
    /// <summary>
    /// 格式化
    /// </summary>
    public static class Format
    {
        /// <summary>
        /// 日期按格式输出；不是日期时原样返回
        /// </summary>
        public static string Date(string strValue, string strFormat)
        {
            // Text that does not parse as a date is returned unchanged, so callers can pass any
            // value through this method.
            return DateTime.TryParse(strValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtValue) ? dtValue.ToString(strFormat, CultureInfo.InvariantCulture) : strValue;
        }

        /// <summary>
        /// 数值按格式输出
        /// </summary>
        public static string Numeric(double value, string strFormat)
        {
            // Under the invariant culture, 1234.5 with the format "N2" gives "1,234.50".
            return value.ToString(strFormat, CultureInfo.InvariantCulture);
        }
    }
}
