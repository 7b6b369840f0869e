/*
 * Turns a stored "yyyy-MM-dd ..." text into a relative label against the server's local date.
 */
using System.Globalization;

namespace ExpressOA.Common
{
    /// <summary>
    /// 日期时间
    /// </summary>
    public static class MyDateTime
    {
        /// <summary>
        /// 易读的时间：今天、昨天的时间前加“今天”、“昨天”，其他原样
        /// </summary>
        public static string ReadableTime(string time)
        {
            string value = time ?? "";
            // Only the first ten characters are parsed, so anything shorter or not in that format
            // is returned as is.
            if (value.Length < 10 || !DateTime.TryParseExact(value.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                return value;
            int space = value.IndexOf(' ');
            // The clock is the text after the first space; with no space, Trim leaves just the
            // word.
            string clock = space > 0 ? value.Substring(space + 1) : "";
            if (date == DateTime.Today)
                return ("今天 " + clock).Trim();
            if (date == DateTime.Today.AddDays(-1))
                return ("昨天 " + clock).Trim();
            return value;
        }
    }
}
