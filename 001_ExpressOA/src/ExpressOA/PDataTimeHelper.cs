/*
 * Turns a comma list of stored times into Unix seconds, one per item: whole numbers pass through
 * as seconds, other text parses as a local date, anything else gives 0, so "1700000000, x" yields
 * [1700000000, 0] and null yields [0].
 */
using System.Globalization;

namespace ExpressOA
{
    /// <summary>
    /// 库中保存的时间
    /// </summary>
    public static partial class PDataTimeHelper
    {
        /// <summary>
        /// 库中保存的时间（逗号分隔，每项为 Unix 时间（秒）或日期文字）转为 Unix 时间；不能识别的项为 0，至少有一项
        /// </summary>
        public static long[] CheckDBAutoDateTime(string strValue)
        {
            string[] arrItem = (strValue ?? "").Split(',', StringSplitOptions.TrimEntries);
            return arrItem.Select(item => long.TryParse(item, out long lngTime) ? lngTime
                : DateTime.TryParse(item, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime dtm) ? new DateTimeOffset(dtm).ToUnixTimeSeconds()
                : 0L).ToArray();
        }
    }
}
