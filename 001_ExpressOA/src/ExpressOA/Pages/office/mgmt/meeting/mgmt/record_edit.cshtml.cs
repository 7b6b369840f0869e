using ExpressOA.EntityFrameworkCore;
using ExpressOA.Options;
using ExpressOA.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Brasator.FlowCore.Flow;
using Brasator.FlowCore.Office;
using static System.Reflection.Metadata.BlobBuilder;
using static Brasator.FlowCore.Office.MeetingData;
using Document = Brasator.FlowCore.Flow.Document;
using Microsoft.Extensions.Localization;
namespace ExpressOA.Pages.office.mgmt.meeting.mgmt;

/// <summary>
/// Editing minutes requires sign-in, and posts must carry an antiforgery token.
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]
public class record_editModel : PageModel
{
    private readonly IStringLocalizer<record_editModel> _stringLocalizer;

    public record_editModel(IStringLocalizer<record_editModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// Bound from "id" on GET and POST, so the edit and delete-file calls name the same meeting.
    /// </summary>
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

    public void OnGet()
    {

    }
    public void OnPost()
    {

    }
    /// <summary>
    /// A GET handler reached by its handler name; it returns an empty result and no page.
    /// </summary>
    public ActionResult OnGetDeleteFile()
    {
        return new EmptyResult();
    }
}
