using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    /// <summary>
    /// Page is reachable only by signed-in users; there is no antiforgery attribute because it has
    /// no post handler.
    /// </summary>
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
        }

        private long intId;

        /// <summary>
        /// Bound from the "pager" query string value, so a plain GET link can move between pages.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        public long TotalItems;
        /// <summary>
        /// Always reports zero pages, whatever TotalItems and PageSize hold.
        /// </summary>
        public long TotalPages => 0;

        public int PageSize;
        public string strPager;

        public System.Data.DataTable dtbAnnouncement;
        public string strMessage;

        public void OnGet()
        {
        }

        public string GetAnnouncementStatus(string strBeginDate, string strEndDate)
        {
            return null!;
        }

        public string GetCount(string readers)
        {
            return null!;
        }

        public string GetUserNames(string userIds)
        {
            return null!;
        }

        public string GetDeptNames(string deptIds)
        {
            return null!;
        }

        public string DisplayAttachment(string attachmentId)
        {
            return null!;
        }
    }
}
