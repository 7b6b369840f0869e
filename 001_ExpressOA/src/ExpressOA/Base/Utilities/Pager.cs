/*
 * Builds a mobile paging bar from AppPager and splices extra URL-escaped query parameters in front
 * of the pager parameter of every link.
 */
using Brasator.FlowCore;

namespace ExpressOA.Base
{
    public static partial class Utilities
    {
        /// <summary>
        /// 分页
        /// </summary>
        public static class Pager
        {
            /// <summary>
            /// 手机页面的分页条（链接为 url?参数&amp;pager=页码），extra 为附加的查询参数 { 名称, 值 }
            /// </summary>
            public static string generatePagerHTML(long currentPage, long totalPages, string url, string[,] extra, HttpContext httpContext)
            {
                // Zero or negative page counts give no bar at all.
                if (totalPages < 1)
                    return "";
                // The current page is clamped into 1..totalPages; with 5 pages, 0 becomes 1 and 9
                // becomes 5. totalPages goes where newsPager passes the item count, with a page
                // size of 1.
                string strBar = new AppPager(totalPages, Math.Min(Math.Max(currentPage, 1), totalPages), 1).GetMobilePagerBar(url ?? "");
                // Accumulates the query string as "name=value&amp;" pairs, HTML-encoded because
                // the result is inserted into markup.
                string strQuery = "";
                // A one-column array gives empty values. For example, {{"type","1"},{"q","a b"}}
                // produces "type=1&amp;q=a%20b&amp;".
                for (int i = 0; i < extra.GetLength(0); i++)
                    strQuery += Uri.EscapeDataString(extra[i, 0]) + "=" + Uri.EscapeDataString(extra.GetLength(1) > 1 ? extra[i, 1] ?? "" : "") + "&amp;";
                // Only links whose query begins with "?pager=" receive the extra parameters.
                return strBar.Replace("?pager=", "?" + strQuery + "pager=");
            }
        }
    }
}
