/*
 * Computes paging figures for a list once, in the constructor, and renders them as Bootstrap-style
 * pagination markup. The constructor validates the requested page, picks a window of at most
 * maxPages page numbers around it and works out zero-based item indexes; the properties cannot be
 * changed from outside afterwards. GetPagerBar draws that window between previous and next arrows.
 * GetMobilePagerBar's arrows jump to the first and last pages, and for a wide window it shows page
 * 1, a 20-page run near the current page and the last page. Both emit an empty list when there are
 * no items.
 */
using System;

namespace Brasator.FlowCore
{
    public class AppPager
    {

        public long TotalItems { get; private set; }
        public long CurrentPage { get; private set; }
        public int PageSize { get; private set; }
        public long TotalPages { get; private set; }
        public long StartPage { get; private set; }
        public long EndPage { get; private set; }
        public long StartIndex { get; private set; }
        public long EndIndex { get; private set; }

        /// <summary>
        /// An empty list gives zero pages, and page 1 still passes because the upper check needs at
        /// least one page; pageSize is expected to be positive since the page count divides by it.
        /// </summary>
        public AppPager(long totalItems, long currentPage = 1, int pageSize = 10, int maxPages = 100)
        {
            // Rounds up so a partial last page counts: 95 items at 10 per page gives 10 pages.
            int totalPages = (int)Math.Ceiling(totalItems / (double)pageSize);
            CurrentPage = currentPage;

            if (currentPage <= 0)
                throw new Exception("請頁碼不可小於0。");
            if (totalPages > 0 && currentPage > totalPages)
                throw new Exception("請頁碼不可大於總頁數。");

            TotalItems = totalItems;
            PageSize = pageSize;

            long startPage;
            long endPage;
            if (totalPages <= maxPages)
            {
                startPage = 1;
                endPage = totalPages;
            }
            else
            {
                // Otherwise the window holds exactly maxPages pages, with pagesBefore pages before
                // the current one and pagesAfter after it, pinned to either end near the edges.
                // With maxPages 10 and 50 pages: pagesBefore 5, pagesAfter 4; page 3 gives 1–10,
                // page 20 gives 15–24, and page 48 gives 41–50 because 48 + 4 reaches 50.
                int pagesBefore = maxPages / 2;
                int pagesAfter = maxPages - pagesBefore - 1;
                if (currentPage <= pagesBefore)
                {
                    startPage = 1;
                    endPage = maxPages;
                }
                else if (currentPage + pagesAfter >= totalPages)
                {
                    startPage = totalPages - maxPages + 1;
                    endPage = totalPages;
                }
                else
                {
                    startPage = currentPage - pagesBefore;
                    endPage = currentPage + pagesAfter;
                }
            }

            // Zero-based index of the page's first item: page 3 at size 10 starts at 20.
            long startIndex = (currentPage - 1) * pageSize;

            TotalPages = totalPages;
            StartPage = startPage;
            EndPage = endPage;
            StartIndex = startIndex;
            // Inclusive last index, clipped to the final item: 95 items, page 10, size 10 gives 90
            // to 94. With no items StartIndex is 0 and EndIndex is -1, an empty range.
            EndIndex = Math.Min(startIndex + pageSize - 1, totalItems - 1);
        }

        /// <summary>
        /// Desktop bar: previous, numbered pages StartPage to EndPage, next. Empty output list when
        /// TotalItems is 0. baseUrl is inserted without encoding and must carry no query string,
        /// since "?pager=" is appended.
        /// </summary>
        public string GetPagerBar(string baseUrl)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("<ul class=\"pagination justify-content-end justify-content-sm-center my-2\">");
            if (TotalItems > 0)
            {
                // Holds the previous page number first and the next page number later.
                long nextPage;

                // <上一頁>
                if (CurrentPage == 1)
                {
                    // On page 1 the previous arrow is a disabled link to '#'.
                    sb.Append("<li class=\"page-item disabled\">");
                    sb.Append("<a class=\"page-link\" href=\"#\">");
                    sb.Append("<span aria-hidden=\"true\">&laquo;</span>");
                    sb.Append("</a>");
                    sb.Append("</li>");
                }
                else
                {
                    nextPage = CurrentPage - 1;
                    sb.Append("<li class=\"page-item\">");
                    sb.Append("<a class=\"page-link\" href=\"");
                    sb.Append(baseUrl);
                    sb.Append("?pager=" + nextPage.ToString());
                    sb.Append("\" aria-label=\"Previous\">");
                    sb.Append("<span aria-hidden=\"true\">&laquo;</span>");
                    sb.Append("</a>");
                    sb.Append("</li>");
                }

                // Numbered links cover only the window fixed by the constructor; the current page
                // gets the active class.
                long pageNo = StartPage;
                while (pageNo <= EndPage)
                {
                    if (pageNo == CurrentPage)
                    {
                        sb.Append("<li class=\"page-item active\">");
                    }
                    else
                    {
                        sb.Append("<li class=\"page-item\">");
                    }
                    sb.Append("<a class=\"page-link\" href=\"");
                    sb.Append(baseUrl);
                    sb.Append("?pager=");
                    sb.Append(pageNo.ToString());
                    sb.Append("\">");
                    sb.Append(pageNo.ToString());
                    sb.Append("</a>");
                    sb.Append("</li>");
                    pageNo += 1;
                }

                // <下一頁>
                if (CurrentPage == TotalPages)
                {
                    // Next is disabled on the last page; when items exist TotalPages is at least
                    // 1, so a single-page list shows both arrows disabled.
                    sb.Append("<li class=\"page-item disabled\">");
                    sb.Append("<a class=\"page-link\" href=\"#\">");
                    sb.Append("<span aria-hidden=\"true\">&raquo;</span>");
                    sb.Append("</a>");
                    sb.Append("</li>");
                }
                else
                {
                    nextPage = CurrentPage + 1;
                    sb.Append("<li class=\"page-item\">");
                    sb.Append("<a class=\"page-link\" href=\"");
                    sb.Append(baseUrl);
                    sb.Append("?pager=" + nextPage.ToString());
                    sb.Append("\" aria-label=\"Next\">");
                    sb.Append("<span aria-hidden=\"true\">&raquo;</span>");
                    sb.Append("</a>");
                    sb.Append("</li>");
                }
            }
            sb.Append("</ul>");
            return sb.ToString();
        }

        /// <summary>
        /// Same outer markup as the desktop bar, but the numbered part depends on how wide the
        /// constructor's window is.
        /// </summary>
        public string GetMobilePagerBar(string baseUrl)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("<ul class=\"pagination justify-content-end justify-content-sm-center my-2\">");
            if (TotalItems > 0)
            {
                // <首頁>
                if (CurrentPage == 1)
                {
                    sb.Append("<li class=\"page-item disabled\">");
                    sb.Append("<a class=\"page-link\" href=\"#\">");
                    sb.Append("<span aria-hidden=\"true\">&laquo;</span>");
                    sb.Append("</a>");
                    sb.Append("</li>");
                }
                else
                {
                    // The leading arrow jumps to page 1, not to the previous page; it is disabled
                    // on page 1.
                    sb.Append("<li class=\"page-item\">");
                    sb.Append("<a class=\"page-link\" href=\"");
                    sb.Append(baseUrl);
                    sb.Append("?pager=1");
                    sb.Append("\" aria-label=\"Previous\">");
                    sb.Append("<span aria-hidden=\"true\">&laquo;</span>");
                    sb.Append("</a>");
                    sb.Append("</li>");
                }

                // <小於20頁, 顯示全部頁碼>
                long startPage;
                long endPage;
                long pageNo;
                // A window spanning at most 20 pages is listed in full; for example, StartPage 1
                // and EndPage 15 gives 15 links.
                if (EndPage - StartPage < 20)
                {
                    startPage = StartPage;
                    endPage = EndPage;
                    pageNo = startPage;
                    while (pageNo <= endPage)
                    {
                        if (pageNo == CurrentPage)
                        {
                            sb.Append("<li class=\"page-item active\">");
                        }
                        else
                        {
                            sb.Append("<li class=\"page-item\">");
                        }
                        sb.Append("<a class=\"page-link\" href=\"");
                        sb.Append(baseUrl);
                        sb.Append("?pager=");
                        sb.Append(pageNo.ToString());
                        sb.Append("\">");
                        sb.Append(pageNo.ToString());
                        sb.Append("</a>");
                        sb.Append("</li>");
                        pageNo += 1;
                    }
                }
                // <大於20頁, 顯示當前前9頁和後10頁以及首頁和末頁>
                else
                {
                    // <顯示首頁>
                    if (CurrentPage == 1)
                    {
                        sb.Append("<li class=\"page-item active\">");
                    }
                    else
                    {
                        sb.Append("<li class=\"page-item\">");
                    }
                    sb.Append("<a class=\"page-link\" href=\"");
                    sb.Append(baseUrl);
                    sb.Append("?pager=1");
                    sb.Append("\">");
                    sb.Append("1");
                    sb.Append("</a>");
                    sb.Append("</li>");

                    // In this branch page 1 and the last page are drawn on their own, so the
                    // middle run stays within 2 to TotalPages-1 and aims at 20 pages, from nine
                    // before to ten after the current page. With 100 pages: page 50 gives 41–60,
                    // page 5 gives 2–21, page 95 gives 80–99.
                    if (CurrentPage - 9 < 2)
                    {
                        startPage = 2;
                        endPage = startPage + 19;
                    }
                    else if (CurrentPage + 10 > TotalPages - 1)
                    {
                        endPage = TotalPages - 1;
                        startPage = endPage - 19;
                    }
                    else
                    {
                        startPage = CurrentPage - 9;
                        endPage = CurrentPage + 10;
                    }
                    // The clamps matter when TotalPages is near 21: with 21 pages, page 1 yields
                    // 2–21, which is cut to 2–20; page 15 yields end 20 and start 1, raised to 2.
                    // Either way, pages 1 and 21 appear only once, as the edge links.
                    if (startPage < 2)
                        startPage = 2;
                    if (endPage > TotalPages - 1)
                        endPage = TotalPages - 1;
                    pageNo = startPage;
                    while (pageNo <= endPage)
                    {
                        if (pageNo == CurrentPage)
                        {
                            sb.Append("<li class=\"page-item active\">");
                        }
                        else
                        {
                            sb.Append("<li class=\"page-item\">");
                        }
                        sb.Append("<a class=\"page-link\" href=\"");
                        sb.Append(baseUrl);
                        sb.Append("?pager=");
                        sb.Append(pageNo.ToString());
                        sb.Append("\">");
                        sb.Append(pageNo.ToString());
                        sb.Append("</a>");
                        sb.Append("</li>");
                        pageNo += 1;
                    }

                    // <顯示末頁>
                    if (CurrentPage == TotalPages)
                    {
                        sb.Append("<li class=\"page-item active\">");
                    }
                    else
                    {
                        sb.Append("<li class=\"page-item\">");
                    }
                    // The last-page link uses TotalPages directly rather than the constructor's
                    // window.
                    sb.Append("<a class=\"page-link\" href=\"");
                    sb.Append(baseUrl);
                    sb.Append("?pager=" + TotalPages);
                    sb.Append("\">");
                    sb.Append(TotalPages.ToString());
                    sb.Append("</a>");
                    sb.Append("</li>");
                }
                
                // <末頁>
                if (CurrentPage == TotalPages)
                {
                    // The trailing arrow is disabled on the last page and otherwise jumps straight
                    // to it, not to the next page.
                    sb.Append("<li class=\"page-item disabled\">");
                    sb.Append("<a class=\"page-link\" href=\"#\">");
                    sb.Append("<span aria-hidden=\"true\">&raquo;</span>");
                    sb.Append("</a>");
                    sb.Append("</li>");
                }
                else
                {
                    sb.Append("<li class=\"page-item\">");
                    sb.Append("<a class=\"page-link\" href=\"");
                    sb.Append(baseUrl);
                    sb.Append("?pager=" + TotalPages);
                    sb.Append("\" aria-label=\"Next\">");
                    sb.Append("<span aria-hidden=\"true\">&raquo;</span>");
                    sb.Append("</a>");
                    sb.Append("</li>");
                }
            }
            sb.Append("</ul>");
            return sb.ToString();
        }
    }
}
