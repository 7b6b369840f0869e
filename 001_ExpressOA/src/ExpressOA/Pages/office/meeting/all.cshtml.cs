using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.meeting
{
    /// <summary>
    /// Lists every meeting page by page; room selection is a GET handler.
    /// </summary>
    [Authorize]
    public class allModel : PageModel
    {
        private readonly IStringLocalizer<allModel> _stringLocalizer;

        public allModel(IStringLocalizer<allModel> stringLocalizer)
        {
        }

        private long intId;

        /// <summary>
        /// Bound from "pager" in the query string so page links work with GET.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        public long TotalItems;
        public int PageSize;
        public string strPager;
        /// <summary>
        /// Always reports zero pages, whatever TotalItems and PageSize hold.
        /// </summary>
        public long TotalPages => 0;
        public System.Data.DataTable dtbMeeting;
        public string strMessage;

        public void OnGet()
        {
        }

        /// <summary>
        /// Runs for GET requests with handler=SelectRoom.
        /// </summary>
        public ActionResult OnGetSelectRoom()
        {
            return null!;
        }

        /// <summary>
        /// Meeting ids are long while room ids are int.
        /// </summary>
        public string GetSchedule(long meetingId)
        {
            return null!;
        }

        public string GetUserNames(string userIds)
        {
            return null!;
        }

        public string GetMeetingRoom(int roomId)
        {
            return null!;
        }

        public string GetDeptNames(string deptIds)
        {
            return null!;
        }
    }
}
