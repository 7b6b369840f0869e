/*
 * Lists all meetings page by page. OnGet counts the meetings, clamps the requested page into
 * range, loads that page and builds the pager bar. The public helpers take a meeting, room, user
 * or department id, or a comma-separated id list, query Db and return display strings. These are
 * schedule times, room names, and user or department names. OnGetSelectRoom returns one
 * VelteRel_Meeting record as JSON.
 */
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System.Data;

namespace ExpressOA.Pages.office.mgmt.meeting.mgmt
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(Microsoft.Extensions.Localization.IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 1;

        public long TotalItems;

        /// <summary>
        /// Used both to compute TotalPages and to fetch the page rows, so both agree.
        /// </summary>
        public int PageSize = 10;

        public string strPager;

        public DataTable dtbMeeting;

        public string strMessage;

        public long TotalPages
        {
            get
            {
                // Rounds up, so 25 items give 3 pages, and 0 items give 0 pages.
                return (long)Math.Ceiling((decimal)TotalItems / PageSize);
            }
        }

        /// <summary>
        /// 全部会议，按页列出
        /// </summary>
        public void OnGet()
        {
            Brasator.FlowCore.Office.MeetingService meetingService = new Brasator.FlowCore.Office.MeetingService();
            TotalItems = meetingService.CountAll();
            // Clamps the page: 0 becomes 1, and 7 becomes 3 when there are 3 pages. With no
            // meetings, Max(TotalPages, 1) keeps the page at 1.
            CurrentPage = Math.Min(Math.Max(CurrentPage, 1), Math.Max(TotalPages, 1));
            dtbMeeting = meetingService.GetAll(PageSize, CurrentPage);
            // The pager bar's links point to the "index" page.
            strPager = new Brasator.FlowCore.AppPager(TotalItems, CurrentPage, PageSize).GetPagerBar("index");
            if (TotalItems == 0)
            {
                strMessage = _stringLocalizer["No meetings."];
            }
        }

        public ActionResult OnGetSelectRoom()
        {
            // The value bound from "pager" is used here as the meeting Id.
            string strWhere = "Id = " + CurrentPage;

            using var db = new Db();
            var jsonResult = new JsonResult(new
            {
                result = db.GetData(strWhere, DatabaseHelper.DecodeString("2DAAAHUAcABkAGEAdABlAGQALABDAHIAZQBhAHQAbwByADIAAQo="), "VelteRel_Meeting")
            });
            return jsonResult;
        }

        public string GetSchedule(long meetingId)
        {
            DataTable dtb;
            // A meeting id of 0 yields an empty string without a query.
            if (meetingId == 0)
            {
                return "";
            }
            string scheduleTimes = "";
            string strWhere = "MeetingId = " + meetingId;
            using var db = new Db();
            dtb = db.GetData(strWhere, DatabaseHelper.DecodeString("2DAAAHUAcABkAGEAdABlAGQALABDAHIAZQBhAHQAbwByADIAAQo="), "VelteRel_MeetingSchedule");
            if (dtb != null && dtb.Rows.Count > 0)
            {
                foreach (DataRow row in dtb.Rows)
                {
                    // Each schedule becomes one line of the form "StartDate StartTime->EndTime"
                    // followed by a <br/> break.
                    scheduleTimes += row["StartDate"].ToString() + " " + row["StartTime"].ToString() + "->" + row["EndTime"].ToString() + "<br/>";
                }
            }
            return scheduleTimes;
        }

        public string GetUserNames(string userIds)
        {
            
            string userNames = "";
            // IdList keeps only the numeric parts, so a list with no numbers skips the query and
            // returns "".
            if(userIds != null && IdList(userIds).Length > 0)
            {
                string strWhere = "Id in (" + IdList(userIds) + ")";
                string strField = "Name";
                using var db = new Db();
                DataTable dtb = db.GetData(strWhere, DatabaseHelper.DecodeString("2DAAAHUAcABkAGEAdABlAGQALABDAHIAZQBhAHQAbwByADIAAQo="), strField);
                if (dtb != null)
                {
                    foreach (DataRow row in dtb.Rows)
                    {
                        // Each name is followed by "; ", including the last.
                        userNames += row[0] + "; ";
                    }
                }
            }
            return userNames;
        }


        private static string IdList(string ids)
        {
            var list = new List<long>();
            // Non-numeric parts are dropped. For example, "12, abc,7," becomes "12,7".
            foreach (string part in ids.Split(','))
            {
                if (long.TryParse(part.Trim(), out long id))
                {
                    list.Add(id);
                }
            }
            return string.Join(",", list);
        }

        public string GetMeetingRoom(int roomId)
        {
            string roomName = "";

            string strWhere = "Id = " + roomId;
            string strField = "RoomName";
            using var db = new Db();
            DataTable dtb = db.GetData(strWhere, DatabaseHelper.DecodeString("2DAAAHUAcABkAGEAdABlAGQALABDAHIAZQBhAHQAbwByADIAAQo="), strField, "VelteRel_MeetingRoom");
            if (dtb != null && dtb.Rows.Count > 0)
            {
                // Only the first column of the first row is used; with no match the result is "".
                roomName = dtb.Rows[0][0].ToString();
            }
            return roomName;
        }

        public string GetDeptNames(string deptIds)
        {

            string deptNames = "";
            if (deptIds != null && IdList(deptIds).Length > 0)
            {
                string strWhere = "Id in (" + IdList(deptIds) + ")";
                string strField = "Name";
                string strTableName = "OUSetup_Dept";
                using var db = new Db();
                DataTable dtb = db.GetData(strWhere, DatabaseHelper.DecodeString("2DAAAHUAcABkAGEAdABlAGQALABDAHIAZQBhAHQAbwByADIAAQo="), strField, strTableName);
                if (dtb != null)
                {
                    foreach (DataRow row in dtb.Rows)
                    {
                        // Each department name is followed by a comma, including the last.
                        deptNames += row[0] + ",";
                    }
                }
            }
            return deptNames;
        }
    }
}
