/*
 * Shows a meeting with its minutes and lets the current user add minutes with files. OnGet loads
 * the meeting; when its Id is not positive, it clears the meeting and sets a message. Otherwise it
 * loads the minutes, the attachment limits and a new random temporary upload id. OnPost checks
 * again that the meeting exists and the text is not blank. It inserts a minutes row under the
 * caller, moves the files uploaded under the temporary id to that row, and redirects back to this
 * page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Brasator.FlowCore.Office;
using static System.Reflection.Metadata.BlobBuilder;
using static Brasator.FlowCore.Office.MeetingData;

namespace ExpressOA.Pages.office.mgmt.meeting.mgmt;

[Authorize]
[ValidateAntiForgeryToken]
public class recordModel : PageModel
{
    private readonly IStringLocalizer<recordModel> _stringLocalizer;

    public recordModel(IStringLocalizer<recordModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intMeetingId { get; set; }
    private long _intMeetingId;
    [BindProperty]
    public string strRecordContent { get; set; }
    private string _strRecordContent;
    public MeetingData? meetingData;
    public List<MeetingMinutesData>? listRecord;
    public string? strMeetingTitle;
    public string? strDeptName;
    public string? strUserName;
    public string? strCreateTime;
    private string _strFileData;
    [BindProperty]
    public string? strTempGuid { get; set; }
    public long intMaxFileSize;
    public string strAttachMaxSize;
    public string strStorageError;
    public bool isPosted;
    public string strMessage;

    /// <summary>
    /// 会议及其纪要，与写纪要时上传文件的临时编号
    /// </summary>
    public void OnGet()
    {
        _intMeetingId = intMeetingId;
        meetingData = new MeetingService().Get(_intMeetingId);
        if (meetingData.Id <= 0)
        {
            meetingData = null;
            strMessage = _stringLocalizer["The meeting does not exist."];
            return;
        }
        strMeetingTitle = meetingData.Title;
        strDeptName = meetingData.Dname;
        strUserName = meetingData.UserName;
        strCreateTime = meetingData.CreateTime.ToString("yyyy-MM-dd HH:mm");
        listRecord = MeetingMinutesDao.GetAll(_intMeetingId);
        strAttachMaxSize = ExpressOA.Common.SystemConfig.AttachMaxSize.ToString();
        intMaxFileSize = ExpressOA.Common.SystemConfig.AttachMaxCount * ExpressOA.Common.SystemConfig.AttachMaxSize;
        // The "N" format gives 32 hex digits with no dashes. The form posts this value back so
        // OnPost can find the files uploaded on this visit.
        strTempGuid = Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// 以当前用户写纪要（文件取自上传临时目录），然后回到本页
    /// </summary>
    public void OnPost()
    {
        isPosted = true;
        _strRecordContent = strRecordContent;
        // The meeting is looked up again from the posted id, because nothing from the earlier GET
        // survives into this request's page model.
        if (new MeetingService().Get(intMeetingId).Id <= 0 || string.IsNullOrWhiteSpace(_strRecordContent))
        {
            // OnGet runs first so that this message replaces any message OnGet sets. OnGet also
            // issues a new temporary id, so files uploaded under the old id are not carried into
            // the next post.
            OnGet();
            strMessage = _stringLocalizer["Enter the minutes."];
            return;
        }
        HostConfig hostConfig = new HostConfig(HttpContext);
        // Participant is the numeric user id parsed from the identity name.
        MeetingMinutesData objRecord = new MeetingMinutesData
        {
            MeetingId = intMeetingId, Participant = long.Parse(User.Identity.Name), Content = _strRecordContent, UserName = hostConfig.UserName, DeptName = hostConfig.DeptName
        };
        // The row is inserted before the move because MoveTempFiles files the uploads under
        // objRecord.Id.
        objRecord.Insert2();
        MeetingMinutesService.MoveTempFiles(strTempGuid, objRecord.Id);
        Response.Redirect("/office/mgmt/meeting/mgmt/record?id=" + intMeetingId);
    }
}
