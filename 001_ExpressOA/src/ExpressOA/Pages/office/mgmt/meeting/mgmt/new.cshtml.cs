/*
 * Creates a meeting. OnGet fills the room drop-down and the attachment limits. It also creates a
 * temporary upload id for the current user, which the form posts back as strTempGuid. OnPost
 * builds a MeetingData from the bound fields and the caller's identity, and
 * MeetingService.SetContent checks and applies the title, content, date and times. On success it
 * saves the attachments found under the temporary id and inserts the meeting. It then adds one
 * schedule row, logs the action and redirects to the edit page.
 */
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Brasator.FlowCore.Office;
using static Brasator.FlowCore.Office.MeetingData;
using Microsoft.Extensions.Options;
using static System.Reflection.Metadata.BlobBuilder;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.meeting.mgmt;

[Authorize]
[ValidateAntiForgeryToken]
public class newModel : PageModel
{
    private readonly IStringLocalizer<newModel> _stringLocalizer;

    public newModel(IStringLocalizer<newModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    public long intMaxFileSize;
    public string strAttachMaxSize;
    public bool isPost;
    public string strMessage;
    public string strStorageError;
    [BindProperty]
    public string? ToId { get; set; }
    [BindProperty]
    public string? Attendee { get; set; }
    [BindProperty]
    public string? strGuest { get; set; }
    [BindProperty]
    public int intRoomId { get; set; }
    private int _intRoomId;
    [BindProperty]
    public List<SelectListItem> listRoomId { get; set; }
    private List<SelectListItem> _listRoomId;
    [BindProperty]
    public bool IsMultiDay { get; set; }
    private bool _IsMultiDay;
    [BindProperty]
    public string strStartDate { get; set; }
    private string _strStartDate;
    [BindProperty]
    public string strStartTime { get; set; }
    private string _strStartTime;
    [BindProperty]
    public string strEndTime { get; set; }
    private string _strEndTime;
    [BindProperty]
    public string strTitle { get; set; }
    private string _strTitle;
    [BindProperty]
    public string strMeetingContent { get; set; }
    private string _strMeetingContent;
    [BindProperty]
    public bool isPublished { get; set; }
    private bool _isPublished;
    [BindProperty]
    public string? strTempGuid { get; set; }
    private string _strTempGuid;
    private string _strAttendee;
    private string _strGuest;
    private string _srtToId;
    /// <summary>
    /// 会议室列表、附件限制与上传附件的临时编号
    /// </summary>
    public void OnGet()
    {
        HostConfig hostConfig = new HostConfig(HttpContext);
        // Each room becomes an option with RoomName as its text and RoomId, as a string, as its
        // value.
        listRoomId = MeetingRoomDao.GetAll().Select(room => new SelectListItem(room.RoomName, room.RoomId.ToString())).ToList();
        strAttachMaxSize = ExpressOA.Common.SystemConfig.AttachMaxSize.ToString();
        intMaxFileSize = ExpressOA.Common.SystemConfig.AttachMaxCount * ExpressOA.Common.SystemConfig.AttachMaxSize;
        // A ref argument must be definitely assigned, so the field is set to empty before
        // GenerateUniqueTempId writes the new id into it.
        _strTempGuid = "";
        OfficeStorage.GenerateUniqueTempId(hostConfig.UserId, ref _strTempGuid);
        strTempGuid = _strTempGuid;
        strStorageError = "";
    }

    /// <summary>
    /// 建会议与其第一天的日程，附件取自临时上传目录；然后转到编辑页（安排日程）
    /// </summary>
    public void OnPost()
    {
        // isPost tells the view that a submission happened, including when the check fails and the
        // form is shown again.
        isPost = true;
        HostConfig hostConfig = new HostConfig(HttpContext);
        MeetingService meetingService = new MeetingService();
        // Null text fields become empty strings. UserId is the identity name, while the user name,
        // department and IP come from HostConfig.
        MeetingData meetingData = new MeetingData
        {
            RoomId = intRoomId, IsPublished = isPublished, ToId = ToId ?? "", Attendee = Attendee ?? "", Guest = strGuest ?? "",
            UserId = User.Identity.Name, UserName = hostConfig.UserName, DeptName = hostConfig.DeptName, CreateTime = DateTime.Now, CreateIp = hostConfig.IpAddress
        };
        // SetContent returns false when the title, date or times are missing, as the message says.
        // OnGet is then run again to rebuild the room list and limits, and this also issues a new
        // temporary upload id.
        if (!MeetingService.SetContent(meetingData, strTitle, strMeetingContent, strStartDate, strStartTime, strEndTime, IsMultiDay))
        {
            strMessage = _stringLocalizer["Enter the title, the date and the times of the meeting."];
            OnGet();
            return;
        }
        // Attachments are gathered first so that the meeting row is inserted with its AttachmentId
        // already set.
        meetingData.AttachmentId = meetingService.SaveAttachments(strTempGuid, null, hostConfig);
        long lngMeetingId = meetingService.Insert(meetingData);
        // The first schedule row uses the meeting title as its agenda. Its date and times are the
        // ones SetContent wrote onto meetingData.
        MeetingScheduleDao.Insert(new MeetingScheduleData
        {
            MeetingId = lngMeetingId, MeetingAgenda = meetingData.Title, StartDate = meetingData.StartDate, StartTime = meetingData.StartTime, EndTime = meetingData.EndTime
        });
        // The identity name is parsed as a numeric user id for the log entry. By this point the
        // meeting and its schedule row are already saved.
        new ExpressOA.Log(long.Parse(User.Identity.Name)).Add("会议", "新建", "新建标题为" + meetingData.Title + "的会议!");
        Response.Redirect("/office/mgmt/meeting/mgmt/edit?id=" + lngMeetingId + "&pager=1");
    }
}
