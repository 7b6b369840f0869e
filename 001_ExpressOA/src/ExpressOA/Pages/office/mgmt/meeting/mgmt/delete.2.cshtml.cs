/*
 * Deletes the meeting given by id, writes a log entry only if the delete succeeds, and then
 * redirects to the meeting list page named by pager.
 */
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.office.mgmt.meeting.mgmt
{
    [Authorize]
    public partial class deleteModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId { get; set; } = 0L;

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; } = 0L;

        /// <summary>
        /// 删除会议（连同日程、纪要与附件），回到会议列表的原页
        /// </summary>
        public void OnGet()
        {
            if (new Brasator.FlowCore.Office.MeetingService().Delete(intMeetingId))
            {
                // User.Identity.Name is parsed as the numeric user id, so a name that is not a
                // number throws here.
                new ExpressOA.Log(long.Parse(User.Identity.Name)).Add("会议", "删除", "删除编号为" + intMeetingId + "的会议!");
            }
            // This redirect runs whether or not the delete succeeded.
            Response.Redirect("/office/mgmt/meeting/mgmt/index?pager=" + intPage);
        }
    }
}
