/*
 * Formats a date for display with the invariant culture, so output does not follow the server
 * locale; 2:05 PM becomes 14:05.
 */
using System.Globalization;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 业务公用方法
    /// </summary>
    public class BaseBusinessLogic
    {
        /// <summary>
        /// 日期时间显示格式（yyyy-MM-dd HH:mm）
        /// </summary>
        public static string FormatDate(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }
    }
}
