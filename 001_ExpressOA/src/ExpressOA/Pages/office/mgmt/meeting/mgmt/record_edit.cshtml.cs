/*
 * Lets the current user edit their minutes for a meeting and manage the files attached to them.
 * OnGet finds the minutes by meeting id and the user's identity name and fills the form. It also
 * sets strAttach to that minutes' file folder followed by a slash, and creates a new temporary
 * upload id. OnPost repeats the lookup, saves the new content, moves the files from the temporary
 * id and redirects to the minutes page. OnGetDeleteFile removes one file from the same minutes'
 * folder and replies in JSON.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Brasator.FlowCore.Office;
using static System.Reflection.Metadata.BlobBuilder;
using static Brasator.FlowCore.Office.MeetingData;
using Microsoft.Extensions.Localization;
namespace ExpressOA.Pages.office.mgmt.meeting.mgmt;

[Authorize]
[ValidateAntiForgeryToken]
public class record_editModel : PageModel
{
    private readonly IStringLocalizer<record_editModel> _stringLocalizer;

    public record_editModel(IStringLocalizer<record_editModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intMeetingId { get; set; }
    private long _intMeetingId;
    [BindProperty]
    public string strRecordContent { get; set; }
    private string _strRecordContent;
    public string? strMeetingTitle;
    public string? strDeptName;
    public string? strUserName;
    public string? strCreateTime;
    private string _strFileData;
    public string strAttach;
    [BindProperty]
    public string? strTempGuid { get; set; }
    public long intMaxFileSize;
    public string strAttachMaxSize;
    public string strStorageError;
    public bool isPosted;
    public string strMessage;

    /// <summary>
    /// 当前用户在会上最后写的纪要填入表单；strAttach 为其文件的目录
    /// </summary>
    public void OnGet()
    {
        _intMeetingId = intMeetingId;
        MeetingData meetingData = new MeetingService().Get(_intMeetingId);
        // The minutes are looked up only when the meeting exists. Otherwise objRecord stays null,
        // and one message covers both a missing meeting and missing minutes.
        MeetingMinutesData objRecord = meetingData.Id > 0 ? MeetingMinutesDao.Get(_intMeetingId, User.Identity.Name) : null;
        if (objRecord == null)
        {
            strMessage = _stringLocalizer["You have written no minutes for this meeting."];
            return;
        }
        strMeetingTitle = meetingData.Title;
        strDeptName = meetingData.Dname;
        strUserName = objRecord.UserName;
        strCreateTime = objRecord.CreateTime.ToString("yyyy-MM-dd HH:mm");
        strRecordContent = objRecord.Content;
        strAttach = MeetingMinutesService.GetFolder("file", objRecord.Id) + "/";
        strAttachMaxSize = ExpressOA.Common.SystemConfig.AttachMaxSize.ToString();
        intMaxFileSize = ExpressOA.Common.SystemConfig.AttachMaxCount * ExpressOA.Common.SystemConfig.AttachMaxSize;
        strTempGuid = Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// 保存当前用户在会上最后写的纪要（文件取自上传临时目录），然后回到纪要页
    /// </summary>
    public void OnPost()
    {
        isPosted = true;
        _strRecordContent = strRecordContent;
        // The record is found again from the posted id and the current user, so the update can
        // only reach minutes that this lookup ties to the caller.
        MeetingMinutesData objRecord = MeetingMinutesDao.Get(intMeetingId, User.Identity.Name);
        // Unlike the record page, OnGet is not run again on failure. The title, author and
        // attachment fields stay unset when the form comes back.
        if (objRecord == null || string.IsNullOrWhiteSpace(_strRecordContent))
        {
            strMessage = _stringLocalizer["Enter the minutes."];
            return;
        }
        objRecord.Content = _strRecordContent;
        objRecord.Update();
        // Files are moved after Update so that the new text and the newly uploaded files end up
        // under the same minutes Id.
        MeetingMinutesService.MoveTempFiles(strTempGuid, objRecord.Id);
        Response.Redirect("/office/mgmt/meeting/mgmt/record?id=" + intMeetingId);
    }

    /// <summary>
    /// 删除当前用户纪要中的一个文件（?handler=DeleteFile&amp;id=会议编号&amp;data=文件名），回应 JSON
    /// </summary>
    public ActionResult OnGetDeleteFile()
    {
        // Path.GetFileName drops any directory part of the data value. For example, "../x.txt"
        // becomes "x.txt", and the path is then combined only with the minutes' own folder.
        _strFileData = Path.GetFileName(Request.Query["data"].ToString());
        MeetingMinutesData objRecord = MeetingMinutesDao.Get(intMeetingId, User.Identity.Name);
        // An empty path stands for no minutes or no file name, and both lead to the not-found
        // reply below.
        string strFile = objRecord == null || _strFileData == "" ? "" : Path.Combine(MeetingMinutesService.GetFolder("file", objRecord.Id), _strFileData);
        if (strFile == "" || !System.IO.File.Exists(strFile))
        {
            // success is sent as the string "true" or "false", not as a JSON boolean.
            return new JsonResult(new { success = "false", message = _stringLocalizer["The file does not exist."].Value });
        }
        System.IO.File.Delete(strFile);
        return new JsonResult(new { success = "true", message = "" });
    }
}
