using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.office.mgmt.meeting.room
{
    [Authorize]
    public class room_listModel : PageModel
    {
        public void OnGet()
        {

        }


    }
}
