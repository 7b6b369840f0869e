/*
 * Searches the signed-in user's visible announcements using the three posted filter fields. A GET
 * only carries over any TempData message. The POST counts the matches, loads them and sets isPost,
 * so the page can tell a search result from a blank form.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.ancmt
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;
        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// These filters bind on POST only because SupportsGet is not set, and a field missing from
        /// the form stays null.
        /// </summary>
        [BindProperty]
        public string strSubject { get; set; } = null;

        [BindProperty]
        public string strBeginTime { get; set; } = null;

        [BindProperty]
        public string strEndTime { get; set; } = null;

        private string strText1;

        private string strText2;

        private string strText3;

        public bool isPost = false;

        public long TotalItems = 0L;

        public DataTable dtbAnnouncement;

        public string strMessage;

        public void OnGet()
        {
            strMessage = TempData["Message"] as string;
        }

        /// <summary>
        /// 按标题与开始日期查询发给当前用户、在发布期内的公告
        /// </summary>
        public void OnPost()
        {
            isPost = true;
            var announcement = new ExpressOA.Base.Announcement(long.Parse(User.Identity.Name));
            TotalItems = announcement.GetTotalItem(strSubject, strBeginTime, strEndTime);
            // Passes 0 for both page and page size instead of the paging values that index uses.
            // The count above comes from a separate call with the same filters.
            dtbAnnouncement = announcement.GetAnnouncements(0, 0, strSubject, strBeginTime, strEndTime);
            if (dtbAnnouncement.Rows.Count == 0)
            {
                strMessage = "没有符合条件的记录!";
            }
        }
    }
}
