/*
 * Lists the announcements the signed-in user can see, one page at a time, with the page number
 * taken from the "pager" query value. OnGet sets the page size, counts the matching rows, clamps
 * the requested page into range, fetches that page and builds the pager bar from the same three
 * numbers.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.ancmt
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 1;

        private long lngValue;

        public long TotalItems = 0L;

        /// <summary>
        /// Ceiling division of items by page size: 25 items at 10 per page give 2 + 1 = 3 pages,
        /// and 0 items give 0. PageSize must be set before this is read.
        /// </summary>
        public long TotalPages
        {
            get
            {
                return TotalItems / PageSize + (TotalItems % PageSize != 0L ? 1L : 0L);
            }
        }

        public int PageSize;

        public string strPager;

        public DataTable dtbAnnouncement;

        public string strMessage;

        /// <summary>
        /// 发给当前用户、在发布期内的公告（每页 10 条）
        /// </summary>
        public void OnGet()
        {
            strMessage = TempData["Message"] as string;
            PageSize = 10;
            lngValue = long.Parse(User.Identity.Name);
            var announcement = new ExpressOA.Base.Announcement(lngValue);
            TotalItems = announcement.GetTotalItem("", "", "");
            // Max(..., 1) keeps the range valid when nothing matches. With 3 pages, pager=7
            // becomes 3, and 0 or less becomes 1.
            CurrentPage = Math.Clamp(CurrentPage, 1, Math.Max(TotalPages, 1));
            dtbAnnouncement = announcement.GetAnnouncements(CurrentPage, PageSize, "", "", "");
            strPager = new Brasator.FlowCore.AppPager(TotalItems, CurrentPage, PageSize).GetPagerBar("index");
        }
    }
}
