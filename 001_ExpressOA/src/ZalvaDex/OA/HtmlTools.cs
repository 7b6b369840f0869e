using System.Net;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.OA
{
    /// <summary>
    /// 页面提示信息的 HTML
    /// </summary>
    public static class HtmlTools
    {
        /// <summary>
        /// 提示信息；isLink 为真且给出 url 时附一个前往 url 的链接
        /// </summary>
        public static string Message(IStringLocalizer localizer, LocalizedString message, string url, bool isLink)
        {
            string html = "<div class=\"message\">" + WebUtility.HtmlEncode(message?.Value) + "</div>";
            if (isLink && !string.IsNullOrEmpty(url))
            {
                html += "<a href=\"" + WebUtility.HtmlEncode(url) + "\">" + WebUtility.HtmlEncode(localizer?["BACK"].Value ?? "BACK") + "</a>";
            }
            return html;
        }
    }
}
