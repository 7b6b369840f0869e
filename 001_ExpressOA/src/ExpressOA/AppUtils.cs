/*
 * Small form-designer helpers: one converts Unix seconds to the server's local time, and one adds
 * the form language to a link as a culture query parameter.
 */
using Microsoft.AspNetCore.WebUtilities;

namespace ExpressOA
{
    /// <summary>
    /// 表单设计器的工具方法
    /// </summary>
    public static partial class AppUtils
    {
        /// <summary>
        /// Unix 时间（秒）转为本地时间
        /// </summary>
        public static DateTime ConvertUnixTimeToDateTime(long lngUnixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(lngUnixTime).LocalDateTime;
        }

        /// <summary>
        /// 表单位置的链接带上表单的语言（strUserId 为当前用户，链接对各用户相同）
        /// </summary>
        public static string TagFormCulture(string strUserId, string strHref, string strFormLanguage)
        {
            // For example, "/form/view?id=5" with "en-US" gives "/form/view?id=5&culture=en-US".
            // An empty or null language returns the href untouched.
            return string.IsNullOrEmpty(strFormLanguage) ? strHref : QueryHelpers.AddQueryString(strHref ?? "", "culture", strFormLanguage);
        }
    }
}
