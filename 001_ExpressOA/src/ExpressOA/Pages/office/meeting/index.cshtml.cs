/*
 * Shows the signed-in user's own meetings, keyed by User.Identity.Name, and can narrow them to one
 * meeting id taken from query_id. OnGet passes 0 when query_id is missing or not a number. The
 * SelectRoom handler passes -1 in that case and for ids of zero or below, then returns the rows as
 * JSON through MeetingService.ToList. The Get* methods are view helpers that forward to
 * MeetingData and XCommon.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore.Office;

namespace ExpressOA.Pages.office.meeting
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "query_id", SupportsGet = true)]
        public string strQueryId { set; get; }

        private string strUserId;

        public System.Data.DataTable dtbMeeting;

        public string strMessage;

        /// <summary>
        /// 我的会议（参会、主持或自己建的会议）；query_id 为会议编号时只列该会议
        /// </summary>
        public void OnGet()
        {
            strUserId = User.Identity.Name;
            // A failed TryParse leaves the id at 0, so "abc" and an empty query_id both reach
            // GetMyMeetings as 0.
            dtbMeeting = new MeetingService().GetMyMeetings(strUserId, long.TryParse(strQueryId, out long lngMeetingId) ? lngMeetingId : 0);
            if (dtbMeeting.Rows.Count == 0)
            {
                strMessage = _stringLocalizer["No meetings."];
            }
        }

        public ActionResult OnGetSelectRoom()
        {
            strUserId = User.Identity.Name;
            // For example, query_id "12" gives 12, while "0", "-5" and "x" all give -1.
            long lngMeetingId = long.TryParse(strQueryId, out long lngId) && lngId > 0 ? lngId : -1;
            return new JsonResult(new { result = MeetingService.ToList(new MeetingService().GetMyMeetings(strUserId, lngMeetingId)) });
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
