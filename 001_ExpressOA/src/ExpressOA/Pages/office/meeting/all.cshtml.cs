/*
 * Lists published meetings one page at a time for signed-in users. OnGet counts the published
 * meetings first, clamps the requested page into the valid range using that count, then fetches
 * that page and builds the pager bar. The SelectRoom handler returns MeetingService.ToList of the
 * meeting when CanView allows it, and of null otherwise. The remaining public methods are helpers
 * the Razor view calls for each row to turn ids into display text.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore.Office;

namespace ExpressOA.Pages.office.meeting
{
    [Authorize]
    public class allModel : PageModel
    {
        private readonly IStringLocalizer<allModel> _stringLocalizer;

        public allModel(IStringLocalizer<allModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        private long intId;

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        public long TotalItems;
        public int PageSize = 10;
        public string strPager;
        /// <summary>
        /// Rounds up: 25 items at 10 per page gives 2.5, so 3 pages, while 0 items gives 0 pages.
        /// </summary>
        public long TotalPages => (long)Math.Ceiling((decimal)TotalItems / PageSize);
        public System.Data.DataTable dtbMeeting;
        public string strMessage;

        /// <summary>
        /// 已发布的会议，按页列出
        /// </summary>
        public void OnGet()
        {
            MeetingService meetingService = new MeetingService();
            TotalItems = meetingService.CountPublished();
            // The clamp has to come after the count, because TotalPages depends on TotalItems. A
            // page of 0 or below becomes 1, and a page past the end becomes the last page. With no
            // items the upper bound is still 1, so the clamp never sees a range whose top is below
            // its bottom.
            CurrentPage = Math.Min(Math.Max(CurrentPage, 1), Math.Max(TotalPages, 1));
            dtbMeeting = meetingService.GetPublished(PageSize, CurrentPage);
            strPager = new Brasator.FlowCore.AppPager(TotalItems, CurrentPage, PageSize).GetPagerBar("all");
            if (TotalItems == 0)
            {
                strMessage = _stringLocalizer["No meetings."];
            }
        }

        public ActionResult OnGetSelectRoom()
        {
            intId = CurrentPage;
            MeetingService meetingService = new MeetingService();
            bool canView = meetingService.CanView(meetingService.Get(intId));
            return new JsonResult(new { result = MeetingService.ToList(canView ? meetingService.GetMeeting(intId) : null) });
        }

        public string GetSchedule(long meetingId)
        {
            return MeetingData.GetSchedule(meetingId);
        }

        public string GetUserNames(string userIds)
        {
            return XCommon.GetUserNames(userIds);
        }

        public string GetMeetingRoom(int roomId)
        {
            return XCommon.GetMeetingRoom(roomId);
        }

        public string GetDeptNames(string deptIds)
        {
            return XCommon.GetDeptNames(deptIds);
        }
    }
}
