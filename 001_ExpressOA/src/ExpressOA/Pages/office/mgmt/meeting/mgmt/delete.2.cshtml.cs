using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.office.mgmt.meeting.mgmt
{
    [Authorize]
    public class deleteModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId { get; set; } = 0L;

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; } = 0L;

        public void OnGet()
        {
        }
    }
}
