/*
 * On each GET, fills listRoom with the rooms that MeetingRoomDao.GetAll returns, for the page view
 * to render.
 */
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Brasator.FlowCore.Office;

namespace ExpressOA.Pages.office.mgmt.meeting.room
{
    [Authorize]
    public class room_listModel : PageModel
    {
        /// <summary>
        /// 会议室列表
        /// </summary>
        public List<MeetingRoomData> listRoom;

        public void OnGet()
        {
            listRoom = MeetingRoomDao.GetAll();
        }


    }
}
