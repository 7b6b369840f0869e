/*
 * Shows one meeting with its minutes, for the id bound from the route or query. OnGet loads the
 * meeting; if CanView rejects it, the meeting is cleared and only a message is set, so the view
 * must check meetingData for null before reading the title fields. Otherwise OnGet copies the
 * header fields, loads the minutes through MeetingMinutesDao and reads the attachment limits from
 * SystemConfig. The helper methods turn ids into display names for the view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore.Office;
using System.Collections.Generic;

namespace ExpressOA.Pages.office.meeting
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class infoModel : PageModel
    {
        private readonly IStringLocalizer<infoModel> _stringLocalizer;

        public infoModel(IStringLocalizer<infoModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intMeetingId { set; get; }
        private long intId;
        public MeetingData meetingData;
        public List<MeetingMinutesData> listRecord;

        public string strMeetingTitle, strDeptName, strUserName;
        public string strCreateTime;

        private string assistantId;

        [BindProperty]
        public string strTempGuid { set; get; }
        public long intMaxFileSize;
        public string strAttachMaxSize;
        public string strStorageError = "false";

        public bool isPosted = false;
        public string strMessage;

        /// <summary>
        /// 会议及其纪要：会议已发布，或当前用户是其参会人、主持人或建会议者
        /// </summary>
        public void OnGet()
        {
            intId = intMeetingId;
            MeetingService meetingService = new MeetingService();
            meetingData = meetingService.Get(intId);
            // CanView gets whatever Get returned, with no separate existence check. The early
            // return keeps listRecord and the size limits from being filled, so on the rejected
            // path they stay null or zero.
            if (!meetingService.CanView(meetingData))
            {
                meetingData = null;
                strMessage = _stringLocalizer["The meeting does not exist or you may not view it."];
                return;
            }
            strMeetingTitle = meetingData.Title;
            strDeptName = meetingData.Dname;
            strUserName = meetingData.UserName;
            // Drops the seconds. The pattern gives a four-digit year, month, day, hours on a
            // 24-hour clock, and minutes.
            strCreateTime = meetingData.CreateTime.ToString("yyyy-MM-dd HH:mm");
            listRecord = MeetingMinutesDao.GetAll(intId);
            strAttachMaxSize = ExpressOA.Common.SystemConfig.AttachMaxSize.ToString();
            // The total upload allowance is the per-file size times the allowed count. For
            // example, a size of 10 with a count of 5 gives 50, in whatever unit SystemConfig
            // uses.
            intMaxFileSize = ExpressOA.Common.SystemConfig.AttachMaxCount * ExpressOA.Common.SystemConfig.AttachMaxSize;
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
