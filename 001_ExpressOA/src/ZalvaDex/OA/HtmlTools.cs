/*
 * Builds HTML fragments as strings: a message box with an optional back link, and a header row of
 * sort buttons for the post list. Localized texts come from the passed localizer; when it is null,
 * the resource key itself is shown.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.OA
{
    /// <summary>
    /// 页面提示信息与列表表头的 HTML
    /// </summary>
    public static class HtmlTools
    {
        /// <summary>
        /// 提示信息；isLink 为真且给出 url 时附一个前往 url 的链接
        /// </summary>
        public static string Message(IStringLocalizer localizer, LocalizedString message, string url, bool isLink)
        {
            // The text is HTML-encoded here; a null message yields an empty div.
            string html = "<div class=\"message\">" + WebUtility.HtmlEncode(message?.Value) + "</div>";
            // The back link is added only when isLink is true and url is non-empty.
            if (isLink && !string.IsNullOrEmpty(url))
            {
                html += "<a href=\"" + WebUtility.HtmlEncode(url) + "\">" + WebUtility.HtmlEncode(localizer?["BACK"].Value ?? "BACK") + "</a>";
            }
            return html;
        }

        /// <summary>
        /// 提示信息；message 为调用方拼好的 HTML（不再转义）
        /// </summary>
        public static string Message(IStringLocalizer localizer, string message, string url, bool isLink)
        {
            // Unlike the LocalizedString overload, the message goes in unencoded, so the caller is
            // responsible for its escaping.
            string html = "<div class=\"message\">" + message + "</div>";
            if (isLink && !string.IsNullOrEmpty(url))
            {
                html += "<a href=\"" + WebUtility.HtmlEncode(url) + "\">" + WebUtility.HtmlEncode(localizer?["BACK"].Value ?? "BACK") + "</a>";
            }
            return html;
        }

        /// <summary>
        /// 列表的排序信息：排序字段、方向（Asc / Desc）与列表页
        /// </summary>
        public class PageListInfo
        {
            public string FieldName { get; set; }
            public string Sort { get; set; }
            public string ActionName { get; set; }
        }

        /// <summary>
        /// 文章列表的表头行：每列一个提交按钮，把查询表单提交到列表页（页面地址不带 .cshtml），
        /// 查询串 pager.sortBy 为该列、pager.sort 为排序方向（当前排序列为相反方向）；当前排序列标出方向
        /// </summary>
        public static string BuildTableCMSListHeading(IStringLocalizer localizer, PageListInfo pageListInfo)
        {
            string[,] columns = { { "POST_TITLE", "标题" }, { "POST_TIME", "发布时间" }, { "DEPT_NAME", "部门" }, { "USER_NAME", "发布人" }, { "HAS_ATTACHMENT", "附件" } };
            // Any Sort value other than "Asc" (ignoring case), null included, counts as
            // descending.
            bool isAsc = string.Equals(pageListInfo.Sort, "Asc", StringComparison.OrdinalIgnoreCase);
            // Drops a .cshtml suffix so the button posts to the routed page: "List.cshtml" becomes
            // "List".
            string action = Regex.Replace(pageListInfo.ActionName ?? "", @"\.cshtml\b", "", RegexOptions.IgnoreCase);
            string html = "<TR class=\"TableHeader\">";
            for (int i = 0; i < columns.GetLength(0); i++)
            {
                bool isCurrent = string.Equals(pageListInfo.FieldName, columns[i, 0], StringComparison.OrdinalIgnoreCase);
                // The current column's button flips its direction and every other column starts
                // with Desc; for example, when sorted by POST_TIME Desc, that button sends Asc and
                // the rest send Desc.
                string sort = isCurrent && !isAsc ? "Asc" : "Desc";
                // The whole formaction URL is HTML-encoded, so the & between parameters becomes
                // &amp; inside the attribute; the current column's label gets ↑ for Asc or ↓ for
                // Desc.
                html += "<TD><button type=\"submit\" formaction=\"" + WebUtility.HtmlEncode(action + "?pager.sortBy=" + columns[i, 0] + "&pager.sort=" + sort) + "\">" +
                    WebUtility.HtmlEncode(localizer?[columns[i, 1]].Value ?? columns[i, 1]) + (isCurrent ? (isAsc ? " ↑" : " ↓") : "") + "</button></TD>";
            }
            return html + "</TR>";
        }
    }
}
