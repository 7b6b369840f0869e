namespace ExpressOA.Code
{
    /// <summary>
    /// 日期格式
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>
        /// 日期格式（moment.js 写法）；没有设置时为 YYYY-MM-DD
        /// </summary>
        public static string GetDateFormat(string strFormat)
        {
            return string.IsNullOrWhiteSpace(strFormat) ? "YYYY-MM-DD" : strFormat.Trim();
        }
    }
}
