/*
 * Serves the meeting-room page as a set of AJAX handlers over the VelteRel_MeetingRoom table. One
 * handler reads a room by id, and the others insert, update or delete a row. Each of those three
 * answers with JSON that carries success, roomId and message. Form fields bind only on POST, but
 * intRoomId also binds on GET, so the select and delete handlers take it from the query string.
 * Each handler opens its own Db in a using declaration, so Db is disposed when the handler
 * returns.
 */
using ExpressOA.Base;
using ExpressOA.Code;
using ZalvaDex;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data;
using System.Reflection.Emit;
using System.Threading;

namespace ExpressOA.Pages.office.mgmt.meeting.room
{
    /// <summary>
    /// Requests must carry the antiforgery token for the handlers to run.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class indexModel : PageModel
    {

        private readonly CommonLocalizationService _localization;
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(CommonLocalizationService localization,
            Microsoft.Extensions.Localization.IStringLocalizer<indexModel> stringLocalizer)
        {
            _localization = localization;
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from the query string as well as the form. When the id is absent it stays 0, so
        /// filters become Id = 0.
        /// </summary>
        [BindProperty(SupportsGet = true)]
        public int intRoomId { get; set; } = 0;

        /// <summary>
        /// Like the fields below, this binds only on POST. On GET requests it keeps its default of
        /// null or 0.
        /// </summary>
        [BindProperty]
        public string strRoomName { get; set; }

        [BindProperty]
        public int intUsageStatus { get; set; } = 0;

        [BindProperty]
        public string strCapacity { get; set; }

        [BindProperty]
        public string strOpeningHours { get; set; }

        [BindProperty]
        public string strCity { get; set; }

        [BindProperty]
        public string strLocation { get; set; }

        [BindProperty]
        public string strEquipmentChecklist { get; set; }

        [BindProperty]
        public string strDescription { get; set; }

        public void OnGet()
        {
           
        }

        /// <summary>
        /// Returns whatever GetData yields for the filter Id = intRoomId, wrapped under the key
        /// result.
        /// </summary>
        public ActionResult OnGetSelectRoom()
        {
            string strWhere = "Id = " + intRoomId;

            using var db = new Db();
            var jsonResult = new JsonResult(new
            {
                result = db.GetData(strWhere, DatabaseHelper.DecodeString("2DAAAHUAcABkAGEAdABlAGQALABDAHIAZQBhAHQAbwByADIAAQo="), "VelteRel_MeetingRoom")
            });
            return jsonResult;
        }

        public ActionResult OnPostAddRoom()
        {
            System.Threading.Thread.Sleep(100); //Let UI display progress bar, then submit control to server backend
            string strMessage;
            // Keys are column names. UsageStatus is stored as text, so 2 is sent as "2".
            StringStringDictionary dic = new StringStringDictionary();
            dic.Add("RoomName", strRoomName);
            dic.Add("UsageStatus", intUsageStatus.ToString());
            dic.Add("Capacity", strCapacity);
            dic.Add("OpeningHours", strOpeningHours);
            dic.Add("City", strCity);
            dic.Add("Location", strLocation);
            dic.Add("EquipmentChecklist", strEquipmentChecklist);
            dic.Add("Description", strDescription);
            // The creator fields come from Session and are set only here. The update handler
            // leaves them as they were.
            dic.Add("Creator", Session.UserId);
            dic.Add("CreatorName", Session.UserName);
            dic.Add("CreaterSite", Session.SiteId);
            using var db = new Db();
            // On success, newRoomId holds the identity value of the inserted row and is returned
            // as roomId. On failure, roomId is 0 and message carries the text from the Db call.
            if (db.AddData_Identity<long>(dic, "VelteRel_MeetingRoom", out long newRoomId, out strMessage))
            {
                var data = new
                {
                    success = "true",
                    roomId = newRoomId,
                    message = strMessage
                };
                return new JsonResult(data);
            }
            else
            {
                var data = new
                {
                    success = "false",
                    roomId = 0,
                    message = strMessage
                };
                return new JsonResult(data);
            }
        }

        public ActionResult OnPostUpdateRoom()
        {
            System.Threading.Thread.Sleep(100); //Let UI display progress bar, then submit control to server backend
            string strMessage;
            StringStringDictionary dic = new StringStringDictionary();
            dic.Add("RoomName", strRoomName);
            dic.Add("UsageStatus", intUsageStatus.ToString());
            dic.Add("Capacity", strCapacity);
            dic.Add("OpeningHours", strOpeningHours);
            dic.Add("City", strCity);
            dic.Add("Location", strLocation);
            dic.Add("EquipmentChecklist", strEquipmentChecklist);
            dic.Add("Description", strDescription);
            // Stamped with the server's local time as year-month-day and 24-hour time.
            dic.Add("ActiveDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            using var db = new Db();
            // Only rows matching Id = intRoomId change. If no id was posted, the filter targets Id
            // 0.
            if (db.UpdateData(dic, "Id = " +intRoomId, "VelteRel_MeetingRoom", out strMessage))
            {
                //Return value must be JSON data, or there will be an error if it's a string
                var data = new
                {
                    success = "true",
                    roomId = intRoomId,
                    message = strMessage
                };
                return new JsonResult(data);
            }
            else
            {
                // A failed update reports roomId 0 rather than the requested id.
                var data = new
                {
                    success = "false",
                    roomId = 0,
                    message = strMessage
                };
                return new JsonResult(data);
            }
        }

        public ActionResult OnGetDeleteRoom()
        {
            string strMessage;

            using var db = new Db();
            // The id comes from the query string. A failure reports roomId 0 together with the Db
            // message.
            if (db.DelData("Id=" + intRoomId, "VelteRel_MeetingRoom", out strMessage))
            {
                var data = new
                {
                    success = "true",
                    roomId = intRoomId,
                    message = strMessage
                };
                return new JsonResult(data);
            }
            else
            {
                var data = new
                {
                    success = "false",
                    roomId = 0,
                    message = strMessage
                };
                return new JsonResult(data);
            }

        }


    }
}
