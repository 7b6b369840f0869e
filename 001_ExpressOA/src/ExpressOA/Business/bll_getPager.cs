/*
 * Builds the standard paging bar from AppPager and inserts a caller-supplied query string in front
 * of the pager parameter.
 */
using Brasator.FlowCore;

namespace ExpressOA.Business
{
    /// <summary>
    /// 分页条
    /// </summary>
    public static class bll_getPager
    {
        /// <summary>
        /// 分页条（链接为 url?参数&amp;pager=页码）：url 为空时指向当前页，strQuery 为附加的查询参数（如 type=1）
        /// </summary>
        public static string newsPager(long currentPage, long totalItems, int pageSize, string url, string strQuery)
        {
            // A page size below 1 or no items gives no bar, which also rules out division by zero.
            if (pageSize < 1 || totalItems < 1)
                return "";
            // Ceiling division: 31 items at 15 per page gives (31 + 14) / 15 = 3 pages.
            long pages = (totalItems + pageSize - 1) / pageSize;
            // The current page is clamped into 1..pages before being passed on.
            string strBar = new AppPager(totalItems, Math.Min(Math.Max(currentPage, 1), pages), pageSize).GetPagerBar(url ?? "");
            // A leading ? or & is trimmed, so "?type=1" gives "?type=1&amp;pager=". The query is
            // inserted as given, so the caller must escape it.
            return string.IsNullOrEmpty(strQuery) ? strBar : strBar.Replace("?pager=", "?" + strQuery.TrimStart('?', '&') + "&amp;pager=");
        }
    }
}
