/*
 * Edits one meeting, whose id is bound from "id". OnGet loads the meeting through MeetingService
 * and copies its fields into bound properties for the form, along with the room list, the
 * attachment limits and a fresh temp id for staged uploads. OnPost validates the posted values and
 * applies them with MeetingService.SetContent, saves the staged attachments, stores the meeting,
 * then calls OnGet so the page shows the stored state. The named handlers answer AJAX calls with
 * JSON objects carrying success, roomId and message; they read and write the
 * VelteRel_MeetingSchedule and VelteRel_Meeting tables through Db. The delete handlers first
 * require the current user to be the meeting's creator.
 */
using ExpressOA.Base;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Threading;
using Microsoft.Extensions.Options;

namespace ExpressOA.Pages.office.mgmt.meeting.mgmt
{
    /// <summary>
    /// Only authenticated users reach any handler of this page.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class editModel : PageModel
    {
        private readonly Microsoft.Extensions.Localization.IStringLocalizer<editModel> _stringLocalizer;

        /// <summary>
        /// Attachment display built by OfficeStorage.Display in OnGet; it is set only once the
        /// meeting has been found.
        /// </summary>
        public string strAttach;
        /// <summary>
        /// Product of the configured attachment count and per-file size, so it is in the same unit
        /// as AttachMaxSize.
        /// </summary>
        public long intMaxFileSize;
        public string strAttachMaxSize;
        /// <summary>
        /// Set by OnPost so the view can tell a postback from a first load.
        /// </summary>
        public bool isPost;
        public string strMessage;
        public string strStorageError;

        public editModel(Microsoft.Extensions.Localization.IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Key of the meeting that every handler reads or writes; it is bound on GET as well as
        /// POST.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId { get; set; } = 0L;

        /// <summary>
        /// Bound from "pager" and only echoed back as roomId by the schedule update and delete
        /// handlers.
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; } = 0L;

        /// <summary>
        /// Id string of the person in charge; the schedule handlers write it as CompereId and
        /// ToName as CompereName.
        /// </summary>
        [BindProperty]
        public string ToId { get; set; }

        [BindProperty]
        public string ToName { get; set; }

        /// <summary>
        /// Id string of the attendees; OnGet derives AttendeeName from it with
        /// XCommon.GetUserNames.
        /// </summary>
        [BindProperty]
        public string Attendee { get; set; }

        [BindProperty]
        public string AttendeeName { get; set; }

        [BindProperty]
        public string strGuest { get; set; }

        [BindProperty]
        public int intRoomId { get; set; } = 0;

        /// <summary>
        /// Rebuilt from MeetingRoomDao on every OnGet, so any posted value is replaced.
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listRoomId { get; set; }

        /// <summary>
        /// In OnPost it forces the schedule end time to 23:59; in AddSchedule it sets IsAllDay to
        /// "1".
        /// </summary>
        [BindProperty]
        public bool IsMultiDay { get; set; } = false;

        [BindProperty]
        public string strStartDate { get; set; }

        [BindProperty]
        public string strStartTime { get; set; }

        [BindProperty]
        public string strEndTime { get; set; }

        [BindProperty]
        public string strTitle { get; set; }

        [BindProperty]
        public string strMeetingContent { get; set; }

        [BindProperty]
        public string strMeetingRichtext { get; set; }

        [BindProperty]
        public bool isPublished { get; set; } = false;

        /// <summary>
        /// Issued in OnGet and posted back, so SaveAttachments can find the files uploaded under
        /// this id.
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; }

        /// <summary>
        /// Id of the VelteRel_MeetingSchedule row that the update and delete handlers target.
        /// </summary>
        [BindProperty(SupportsGet = true)]
        public long intScheduleId { get; set; } = 0;

        [BindProperty]
        public string strScheduleStartDate { get; set; }

        [BindProperty]
        public string strScheduleStartTime { get; set; }

        [BindProperty]
        public string strScheduleEndTime { get; set; }

        [BindProperty]
        public string strMeetingAgenda { get; set; }

        /// <summary>
        /// 会议的内容、时间、会议室、人员与附件填入表单
        /// </summary>
        public void OnGet()
        {
            HostConfig hostConfig = new HostConfig(HttpContext);
            // Each room becomes an option with RoomName as its text and RoomId as its value.
            listRoomId = Brasator.FlowCore.Office.MeetingRoomDao.GetAll().Select(room => new SelectListItem(room.RoomName, room.RoomId.ToString())).ToList();
            strAttachMaxSize = ExpressOA.Common.SystemConfig.AttachMaxSize.ToString();
            // For example, a count of 5 and a size of 10 gives 10 × 5 = 50.
            intMaxFileSize = ExpressOA.Common.SystemConfig.AttachMaxCount * ExpressOA.Common.SystemConfig.AttachMaxSize;
            string strTempId = "";
            // GenerateUniqueTempId fills strTempId through its ref parameter. Each page load gets
            // its own id.
            Brasator.FlowCore.Office.OfficeStorage.GenerateUniqueTempId(hostConfig.UserId, ref strTempId);
            strTempGuid = strTempId;
            strStorageError = "";
            Brasator.FlowCore.Office.MeetingData meetingData = new Brasator.FlowCore.Office.MeetingService().Get(intMeetingId);
            // For a missing meeting the form stays empty, but the room list, the limits and the
            // temp id are already set, so the view can still render.
            if (meetingData.Id <= 0)
            {
                strMessage = _stringLocalizer["The meeting does not exist."];
                return;
            }
            ToId = meetingData.ToId;
            ToName = XCommon.GetUserNames(meetingData.ToId);
            Attendee = meetingData.Attendee;
            AttendeeName = XCommon.GetUserNames(meetingData.Attendee);
            strGuest = meetingData.Guest;
            intRoomId = meetingData.RoomId;
            IsMultiDay = meetingData.IsMultiDay;
            strStartDate = meetingData.StartDate.ToString("yyyy-MM-dd");
            // StartTime and EndTime are nullable; a null time leaves the field null rather than
            // formatted.
            strStartTime = meetingData.StartTime?.ToString("HH:mm");
            strEndTime = meetingData.EndTime?.ToString("HH:mm");
            strTitle = meetingData.Title;
            strMeetingContent = meetingData.MeetingContent;
            // The rich text editor and the plain content field both start from the same stored
            // content.
            strMeetingRichtext = meetingData.MeetingContent;
            isPublished = meetingData.IsPublished;
            strAttach = Brasator.FlowCore.Office.OfficeStorage.Display(hostConfig.UserId, meetingData.AttachmentId, hostConfig.Culture);
        }

        public void OnPost()
        {
            // The schedule fields mirror the meeting's date and times, so a later AddSchedule call
            // from the page can use them.
            strScheduleStartTime = strStartTime;
            strScheduleEndTime = strEndTime;
            strScheduleStartDate = strStartDate;
            if (IsMultiDay)
            {
                // A multi-day meeting's schedule entry runs to the end of its start day.
                strScheduleEndTime = "23:59";
            }
            isPost = true;
            HostConfig hostConfig = new HostConfig(HttpContext);
            Brasator.FlowCore.Office.MeetingService meetingService = new Brasator.FlowCore.Office.MeetingService();
            Brasator.FlowCore.Office.MeetingData meetingData = meetingService.Get(intMeetingId);
            // The meeting must exist before SetContent runs. SetContent returns false when the
            // title, date or times are not acceptable, and nothing is saved in that case.
            if (meetingData.Id <= 0 || !Brasator.FlowCore.Office.MeetingService.SetContent(meetingData, strTitle, strMeetingContent, strStartDate, strStartTime, strEndTime, IsMultiDay))
            {
                strMessage = _stringLocalizer["Enter the title, the date and the times of the meeting."];
                return;
            }
            meetingData.RoomId = intRoomId;
            // Null form values become empty strings, so the stored fields are never null.
            meetingData.ToId = ToId ?? "";
            meetingData.Attendee = Attendee ?? "";
            meetingData.Guest = strGuest ?? "";
            meetingData.IsPublished = isPublished;
            // SaveAttachments takes the staged temp id and the current AttachmentId and returns
            // the id to store.
            meetingData.AttachmentId = meetingService.SaveAttachments(strTempGuid, meetingData.AttachmentId, hostConfig);
            meetingService.Update(meetingData);
            // Reloading through OnGet shows the stored values and issues a new temp id. The
            // success text is set afterwards so that it is the message shown.
            OnGet();
            strMessage = _stringLocalizer["The meeting is saved."];
        }
        
        /// <summary>
        /// 当前用户是会议的负责人（建会议者）
        /// </summary>
        private bool IsResponsiblePerson()
        {
            // Loads the meeting again and compares its creator's UserId with the signed-in user's
            // name.
            return new Brasator.FlowCore.Office.MeetingService().Get(intMeetingId).UserId == User.Identity.Name;
        }

        public string MomentShortDatePattern()
        {
            // Reads the site setting "wf_moment_shortdatepattern" for the current site and
            // converts it with DateTimeHelper.GetDateFormat.
            return DateTimeHelper.GetDateFormat(ExpressOA.Code.Sys.GetValue("wf_moment_shortdatepattern", Session.SiteId));
        }
        
        public ActionResult OnGetSelectSchedule()
        {
            // intMeetingId is a long, so only its digits enter the filter.
            string strWhere = "MeetingId = " + intMeetingId;

            using var db = new Db();
            var jsonResult = new JsonResult(new
            {
                result = db.GetData(strWhere, DatabaseHelper.DecodeString("2DAAAHUAcABkAGEAdABlAGQALABDAHIAZQBhAHQAbwByADIAAQo="), "VelteRel_MeetingSchedule")
            });
            return jsonResult;
        }

        private static string SqlText(string value)
        {
            // Doubles single quotes so a value can sit inside a '...' SQL literal, and turns null
            // into an empty string. For example, O'Neil becomes O''Neil.
            return (value ?? "").Replace("'", "''");
        }

        public ActionResult OnPostAddSchedule()
        {
            string strMessage;
            bool blnIsUpdate = false;
            DateTime tmpDate;
            // dic is used only for an insert and records the session user as creator. dic1 is used
            // only to update an overlapping row and stamps ActiveDate instead.
            StringStringDictionary dic = new StringStringDictionary();
            dic.Add("MeetingId", intMeetingId.ToString());
            dic.Add("StartDate", strScheduleStartDate);
            dic.Add("StartTime", strScheduleStartTime);
            dic.Add("EndTime", strScheduleEndTime);
            dic.Add("MeetingAgenda", strMeetingAgenda);

            dic.Add("Creator", Session.UserId);
            dic.Add("CreatorName", Session.UserName);
            StringStringDictionary dic1 = new StringStringDictionary();
            dic1.Add("MeetingId", intMeetingId.ToString());
            dic1.Add("StartDate", strScheduleStartDate);
            dic1.Add("StartTime", strScheduleStartTime);
            dic1.Add("EndTime", strScheduleEndTime);
            dic1.Add("MeetingAgenda", strMeetingAgenda);
            dic1.Add("ActiveDate", DateTime.Now.ToString());
            string startDate = SqlText(strScheduleStartDate);
            string startTime = SqlText(strScheduleStartTime);
            string endTime = SqlText(strScheduleEndTime);
            using var db = new Db();
            // First tries to overwrite a schedule row on the same date whose range overlaps the
            // new one: the new range lies inside it, or the new start or end falls within it. For
            // example, with an existing row 09:00–10:00, a new entry 09:30–11:00 matches on its
            // start. A new range that fully encloses an existing one, such as 08:00–12:00, matches
            // none of the clauses.
            if (!db.UpdateData(dic1, "MeetingId= " + intMeetingId + " and StartDate = '" + startDate + "' and (('" + startTime + "' >= StartTime and '" + endTime + "' <= EndTime)   or ('" + startTime + "' >= StartTime and '" + startTime + "' <= EndTime) or  ('" + endTime + "' >= StartTime and '" + endTime + "' <= EndTime))", "VelteRel_MeetingSchedule", out strMessage))
            {
                // When nothing was updated, a row is inserted only if the start date parses.
                // Otherwise blnIsUpdate stays false and the reply reports "schedule conflict".
                if (DateTime.TryParse(strScheduleStartDate, out tmpDate))
                {
                    if (IsMultiDay)
                    {
                        dic.Add("IsAllDay", "1");
                    }
                    else
                    {
                        dic.Add("IsAllDay", "0");
                    }
                    blnIsUpdate = db.AddData(dic, "VelteRel_MeetingSchedule");
                }
            }
            else
            {
                blnIsUpdate = true;
            }
            if (blnIsUpdate)
            {
                DataTable dtb;

                // The same values go to the meeting row, keyed by MeetingId, and then to the
                // schedule row, keyed by intScheduleId.
                StringStringDictionary dict = new StringStringDictionary();
                dict.Add("ScheduleId", intScheduleId.ToString());
                dict.Add("Attendees", Attendee);
                dict.Add("AttendeesName", AttendeeName);
                dict.Add("Guests", strGuest);
                dict.Add("ActiveDate", DateTime.Now.ToString());
                dict.Add("RoomId", intRoomId.ToString());
                dict.Add("CompereId", ToId);
                dict.Add("CompereName", ToName);


                // If the meeting row fails to update, the handler returns before the schedule row
                // is touched.
                if (!db.UpdateData(dict, "MeetingId=" + intMeetingId, "VelteRel_Meeting", out strMessage))
                {
                    var data1 = new
                    {
                        success = "false",
                        roomId = 0,
                        message = strMessage
                    };
                    return new JsonResult(data1);
                }
                if (!db.UpdateData(dict, "Id=" + intScheduleId, "VelteRel_MeetingSchedule", out strMessage))
                {
                    var data1 = new
                    {
                        success = "false",
                        roomId = 0,
                        message = strMessage
                    };
                    return new JsonResult(data1);
                }

                string strWhere = "MeetingId = " + intMeetingId;

                // On success the reply carries the meeting's VelteRel_Meeting rows as Json, and
                // the meeting id as roomId.
                dtb = db.GetData(strWhere, DatabaseHelper.DecodeString("2DAAAHUAcABkAGEAdABlAGQALABDAHIAZQBhAHQAbwByADIAAQo="), "VelteRel_Meeting");

                var data = new
                {
                    success = "true",
                    roomId = intMeetingId,
                    message = strMessage,
                    Json = dtb
                };
                return new JsonResult(data);
            }
            else
            {
                var data = new
                {
                    success = "false",
                    roomId = 0,
                    message = "schedule conflict"
                };
                return new JsonResult(data);
            }
        }

        public ActionResult OnPostUpdateSchedule()
        {

            string strMessage;

            // Changes only the people, guests, room and compere, not dates or times. The meeting
            // row is written before the schedule row.
            StringStringDictionary dict = new StringStringDictionary();
            dict.Add("ScheduleId", intScheduleId.ToString());
            dict.Add("Attendees", Attendee);
            dict.Add("AttendeesName", AttendeeName);
            dict.Add("Guests", strGuest);
            dict.Add("ActiveDate", DateTime.Now.ToString());
            dict.Add("RoomId", intRoomId.ToString());
            dict.Add("CompereId", ToId);
            dict.Add("CompereName", ToName);
            using var db = new Db();
            //VelteRel_Meeting
            if (!db.UpdateData(dict, "MeetingId=" + intMeetingId, "VelteRel_Meeting", out strMessage))
            {
                var data1 = new
                {
                    success = "false",
                    roomId = intPage,
                    message = strMessage,
                };
                return new JsonResult(data1);
            }
            if (!db.UpdateData(dict, "Id=" + intScheduleId, "VelteRel_MeetingSchedule", out strMessage))
            {
                var data1 = new
                {
                    success = "false",
                    roomId = intPage,
                    message = strMessage
                };
                return new JsonResult(data1);
            }
            else
            {
                var data = new
                {
                    success = "true",
                    roomId = intPage,
                    message = strMessage
                };
                return new JsonResult(data);
            }
        }

        public ActionResult OnPostDeleteSchedule()
        {

            string strMessage;

            // Only the meeting's creator may delete a schedule.
            if (!IsResponsiblePerson())
                return new JsonResult(new { success = "false", roomId = 0, message = _stringLocalizer["Only the meeting's responsible person may change it."].Value });
            using var db = new Db();
            // Matching on both Id and MeetingId means a schedule id that belongs to another
            // meeting deletes nothing.
            if (db.DelData("Id=" + intScheduleId + " AND MeetingId=" + intMeetingId, "VelteRel_MeetingSchedule", out strMessage))
            {
                string strWhere = "MeetingId = " + intMeetingId;
                DataTable dtb;
                dtb = db.GetData(strWhere, DatabaseHelper.DecodeString("2DAAAHUAcABkAGEAdABlAGQALABDAHIAZQBhAHQAbwByADIAAQo="), "VelteRel_MeetingSchedule");
                // The remaining schedules are sent back so the client can redraw its list.
                if (dtb.Rows.Count > 0) 
                {
                    var data = new
                    {
                        success = "true",
                        Json = dtb,
                        roomId = intPage,
                        message = strMessage
                    };
                    return new JsonResult(data);
                }
                else 
                {
                    // Once the last schedule is gone, the meeting row itself is deleted. The empty
                    // Json value in that reply lets the client tell this case apart.
                    if (db.DelData("MeetingId=" + intMeetingId, "VelteRel_Meeting", out strMessage))
                    {
                        var data = new
                        {
                            success = "true",
                            Json = "",
                            roomId = intPage,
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

        public ActionResult OnPostDeleteFile()
        {
            string strMessage;

            // Only the meeting's creator may remove its attachment.
            if (!IsResponsiblePerson())
                return new JsonResult(new { success = "false", roomId = 0, message = _stringLocalizer["Only the meeting's responsible person may change it."].Value });

            using var db = new Db();
            // Reads the stored attachment name and id from Ex_VelteRel_Meeting.
            DataRow dtr = db.GetDataRow("where Id=" + intMeetingId, "Id,Attach", "Ex_VelteRel_Meeting");
            if (dtr != null)
            {
                Attach attach = new();
                // The Attach fields are filled before Start, and Join makes the handler wait until
                // DeleteAttach has finished.
                Thread thread = new Thread(new ThreadStart(attach.DeleteAttach));
                attach.strFileName = Server.Decode(dtr["Attach"].ToString());
                attach.strPostFlag = dtr["Id"].ToString();
                attach.strPostType = "Meeting";
                thread.Start();
                thread.Join();
            }
            // The Attach column is cleared even when no row was found above.
            if (db.UpdateData("Attach = ''", "Id=" + intMeetingId, "VelteRel_Meeting", out strMessage))
            {
                var data = new
                {
                    success = "true",
                    roomId = intMeetingId,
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
        
        /// <summary>
        /// 会议附件中的第一张图片作为首页图片（附件的文件编号）
        /// </summary>
        public ActionResult OnGetHomePicture()
        {
            Brasator.FlowCore.Office.MeetingService meetingService = new Brasator.FlowCore.Office.MeetingService();
            Brasator.FlowCore.Office.MeetingData meetingData = meetingService.Get(intMeetingId);
            // Only an existing meeting with an AttachmentId is searched. The first file whose
            // content_type starts with "image/" is chosen, in the row order that
            // SelectByAttachmentId returns.
            DataRow drImage = meetingData.Id > 0 && !string.IsNullOrEmpty(meetingData.AttachmentId)
                ? Brasator.FlowCore.Office.OfficeFilesDao.SelectByAttachmentId(meetingData.AttachmentId).Rows.Cast<DataRow>().FirstOrDefault(dr => Convert.ToString(dr["content_type"]).StartsWith("image/"))
                : null;
            if (drImage != null)
            {
                // The chosen file's file_guid becomes the meeting's home picture and is stored at
                // once.
                meetingData.HomePicture = Convert.ToString(drImage["file_guid"]);
                meetingService.Update(meetingData);
            }
            // On success the message carries the file guid and roomId carries the meeting id;
            // without an image the reply is "false", 0 and an empty message.
            var forum = new
            {
                success = drImage != null ? "true" : "false",
                roomId = drImage != null ? intMeetingId : 0,
                message = drImage != null ? meetingData.HomePicture : ""
            };

            return new JsonResult(forum);
        }
    }
}
