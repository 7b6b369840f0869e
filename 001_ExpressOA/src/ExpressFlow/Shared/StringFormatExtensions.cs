/*
 * Normalizes stored times for display.
 */
using System.Globalization;

namespace ExpressFlow.Shared
{
    /// <summary>
    /// 表单数据中保存的时间的显示
    /// </summary>
    public static class StringFormatExtensions
    {
        /// <summary>
        /// 保存的时间（日期文字或 Unix 时间（秒））显示为 yyyy-MM-dd HH:mm；不是时间时原样，null 为空字符串
        /// </summary>
        public static string format(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Any integer text is taken as Unix seconds and shown in the server's local time zone;
            // for example, "0" gives "1970-01-01 00:00" on a UTC server. Values outside the
            // supported range make FromUnixTimeSeconds throw.
            if (long.TryParse(value, out long lngUnixTime))
            {
                return DateTimeOffset.FromUnixTimeSeconds(lngUnixTime).LocalDateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            }
            // Other text is parsed with the invariant culture, and anything that does not parse is
            // returned as given.
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtm)
                ? dtm.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) : value;
        }
    }
}
