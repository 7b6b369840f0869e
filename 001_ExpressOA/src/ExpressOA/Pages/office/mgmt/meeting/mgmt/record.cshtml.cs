using ExpressOA.EntityFrameworkCore;
using ExpressOA.Options;
using ExpressOA.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Brasator.FlowCore.Flow;
using Brasator.FlowCore.Office;
using static System.Reflection.Metadata.BlobBuilder;
using static Brasator.FlowCore.Office.MeetingData;
using Document = Brasator.FlowCore.Flow.Document;

namespace ExpressOA.Pages.office.mgmt.meeting.mgmt;

/// <summary>
/// Writing minutes requires sign-in, and posts must carry an antiforgery token.
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]
public class recordModel : PageModel
{
    private readonly IStringLocalizer<recordModel> _stringLocalizer;

    public recordModel(IStringLocalizer<recordModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// The meeting id comes from the "id" route or query value on both GET and POST.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intMeetingId { get; set; }
    private long _intMeetingId;
    /// <summary>
    /// Minutes text is bound only on POST; on GET it stays unset.
    /// </summary>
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
    /// <summary>
    /// Posted back with the form so the attachments it names stay grouped with these minutes.
    /// </summary>
    [BindProperty]
    public string? strTempGuid { get; set; }
    public long intMaxFileSize;
    public string strAttachMaxSize;
    public string strStorageError;
    public bool isPosted;
    public string strMessage;

    public void OnGet()
    {

    }
    public void OnPost()
    {

    }
}
