/*
 * Converts an ISO 8601 timestamp into local time text with invariant-culture parsing; a value
 * carrying an offset such as +00:00 is shifted to the server's zone, and unparseable or null input
 * comes back unchanged.
 */
using System.Globalization;

namespace ExpressOA
{
    /// <summary>
    /// 上传记录中的时间
    /// </summary>
    public static partial class PDataTimeHelper
    {
        /// <summary>
        /// ISO 8601 的时间（DateTime.ToString("o")）转为 yyyy-MM-dd HH:mm:ss 的本地时间；不能识别时原样
        /// </summary>
        public static string ConvertDateTimeSqlServerToSqlite(string value)
        {
            return DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset dto)
                ? dto.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : value;
        }
    }
}
