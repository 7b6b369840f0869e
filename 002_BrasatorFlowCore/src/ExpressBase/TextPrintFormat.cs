/*
 * Formats a printed field value with a numeric or date-time format string in a given culture.
 */
using System;
using System.Globalization;

namespace ExpressBase
{
    /// <summary>
    /// 打印格式：数字与日期时间按格式字符串输出
    /// </summary>
    public class TextPrintFormat
    {
        /// <summary>
        /// 值为数字且有数字格式时按数字格式，为日期时间且有日期格式时按日期格式，否则原样
        /// </summary>
        public static string PrintFormat(string strValue, string datetimeFormat, string numericFormat, CultureInfo currentCulture)
        {
            // Uses the thread's current culture when none is passed.
            CultureInfo culture = currentCulture ?? CultureInfo.CurrentCulture;
            // Null becomes an empty string. Blank or whitespace text is returned unchanged.
            if (string.IsNullOrWhiteSpace(strValue))
                return strValue ?? "";
            // The number parse runs first, so text that parses as both a number and a date uses
            // numericFormat. For example, "1,234.5" with "N2" in en-US gives "1,234.50".
            if (!string.IsNullOrEmpty(numericFormat) && decimal.TryParse(strValue, NumberStyles.Number, culture, out decimal decValue))
                return decValue.ToString(numericFormat, culture);
            if (!string.IsNullOrEmpty(datetimeFormat) && DateTime.TryParse(strValue, culture, DateTimeStyles.None, out DateTime dtmValue))
                return dtmValue.ToString(datetimeFormat, culture);
            return strValue;
        }
    }
}
