/*
 * Shows one meeting and its minutes for management. OnGet loads the meeting by the bound id and
 * copies its display fields into strings. It then loads all minutes and the attachment limits. The
 * Get… helpers let the Razor view turn schedule, user, department and room ids into text by
 * delegating to MeetingData and XCommon.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Brasator.FlowCore.Office;
using static System.Reflection.Metadata.BlobBuilder;
using static Brasator.FlowCore.Office.MeetingData;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Localization;
namespace ExpressOA.Pages.office.mgmt.meeting.mgmt;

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
    public long intMeetingId { get; set; }
    private long _intMeetingId;
    public MeetingData? meetingData;
    public List<MeetingMinutesData>? listRecord;
    public string? strMeetingTitle;
    public string? strDeptName;
    public string? strUserName;
    public string? strCreateTime;
    private string? _strFileData;
    [BindProperty]
    public string? strTempGuid { get; set; }
    public long intMaxFileSize;
    public string strAttachMaxSize;
    public string strStorageError;
    public bool isPosted;
    public string strMessage;

    /// <summary>
    /// 会议及其纪要（管理）
    /// </summary>
    public void OnGet()
    {
        _intMeetingId = intMeetingId;
        meetingData = new MeetingService().Get(_intMeetingId);
        // An Id of zero or less counts as not found. meetingData is cleared so the view sees null.
        // The early return leaves listRecord null, intMaxFileSize 0 and strAttachMaxSize unset.
        if (meetingData.Id <= 0)
        {
            meetingData = null;
            strMessage = _stringLocalizer["The meeting does not exist."];
            return;
        }
        strMeetingTitle = meetingData.Title;
        strDeptName = meetingData.Dname;
        strUserName = meetingData.UserName;
        // The creation time is shown to the minute, for example 2024-03-05 14:30, with a 24-hour
        // clock.
        strCreateTime = meetingData.CreateTime.ToString("yyyy-MM-dd HH:mm");
        listRecord = MeetingMinutesDao.GetAll(_intMeetingId);
        strAttachMaxSize = ExpressOA.Common.SystemConfig.AttachMaxSize.ToString();
        // The total upload allowance is the per-file limit times the file count, in whatever unit
        // AttachMaxSize uses. For example, 5 files at 10 each gives 50.
        intMaxFileSize = ExpressOA.Common.SystemConfig.AttachMaxCount * ExpressOA.Common.SystemConfig.AttachMaxSize;
    }
    public string GetSchedule(long meetingId)
    {
        return MeetingData.GetSchedule(meetingId);
    }
    public string GetUserNames(string userIds)
    {
        string s=XCommon.GetUserNames(userIds);
        return s;
    }
    public string GetMeetingRoom(int roomId)
    {
        return XCommon.GetMeetingRoom(roomId);
    }
    public string GetDeptNames(string deptIds)
    {
        string s = XCommon.GetDeptNames(deptIds);
        return s;
    }
}
