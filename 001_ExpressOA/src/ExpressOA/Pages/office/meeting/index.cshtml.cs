using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.meeting
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
        }

        /// <summary>
        /// Bound from "query_id" in the query string; it is a string, so no number check is made at
        /// binding.
        /// </summary>
        [BindProperty(Name = "query_id", SupportsGet = true)]
        public string strQueryId { set; get; }

        private string strUserId;

        public System.Data.DataTable dtbMeeting;

        public string strMessage;

        public void OnGet()
        {
        }

        /// <summary>
        /// Also served by GET with handler=SelectRoom, as on the all-meetings page.
        /// </summary>
        public ActionResult OnGetSelectRoom()
        {
            return null!;
        }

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
