/*
 * Formats dates as the legacy pages' text, and shifts such text by a unit while keeping whether
 * the text carried a time.
 */
using System.Globalization;

namespace ExpressOA
{
    /// <summary>
    /// 日期表达式（旧版页面的日期文本：yyyy-MM-dd 或 yyyy-MM-dd HH:mm:ss）
    /// </summary>
    public static class Expression
    {
        /// <summary>
        /// 日期的文本；isWithTime 时带时分秒
        /// </summary>
        public static string RenderNow(DateTime dtmNow, bool isWithTime)
        {
            // Invariant culture keeps the separators fixed whatever the server's culture is.
            return dtmNow.ToString(isWithTime ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 日期加减：strUnit 为 yyyy（年）、yyyy-MM 或 MM（月）、dd（日）、HH（时）、mm（分）、ss（秒）；
        /// 结果的格式与传入的日期相同（有时间部分则带时分秒）
        /// </summary>
        public static string DateAdd(string strDate, string strUnit, int intAmount)
        {
            // Throws FormatException when the text can't be parsed.
            DateTime dtmDate = DateTime.Parse(strDate, CultureInfo.InvariantCulture);
            // Units are case-sensitive: "MM" adds months while "mm" adds minutes, and any other
            // unit throws ArgumentException.
            dtmDate = strUnit switch
            {
                "yyyy" => dtmDate.AddYears(intAmount),
                "yyyy-MM" or "MM" => dtmDate.AddMonths(intAmount),
                "dd" => dtmDate.AddDays(intAmount),
                "HH" => dtmDate.AddHours(intAmount),
                "mm" => dtmDate.AddMinutes(intAmount),
                "ss" => dtmDate.AddSeconds(intAmount),
                _ => throw new ArgumentException("unknown date unit: " + strUnit, nameof(strUnit))
            };
            // The output keeps a time only if the input contained ':'. So adding 3 "HH" to
            // date-only text shifts the hidden time but still prints just the date.
            return RenderNow(dtmDate, strDate.Contains(':'));
        }
    }
}
