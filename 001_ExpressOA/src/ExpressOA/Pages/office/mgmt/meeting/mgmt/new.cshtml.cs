using Microsoft.AspNetCore.Localization;
using ExpressOA.PageBase;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using MimeKit.Text;
using Brasator.FlowCore.Office;
using static Brasator.FlowCore.Office.MeetingData;
using ExpressOA.Options;
using Microsoft.Extensions.Options;
using static System.Reflection.Metadata.BlobBuilder;
using MimeKit;
using Document = Brasator.FlowCore.Flow.Document;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.meeting.mgmt;

/// <summary>
/// Creating a meeting needs a signed-in user, and the form post must carry an antiforgery token.
/// </summary>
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
    /// <summary>
    /// Recipient, attendee and guest values arrive as raw strings from the form and are nullable,
    /// so an empty field binds as null.
    /// </summary>
    [BindProperty]
    public string? ToId { get; set; }
    [BindProperty]
    public string? Attendee { get; set; }
    [BindProperty]
    public string? strGuest { get; set; }
    /// <summary>
    /// Bound on POST only; a room id of zero means the form sent no value.
    /// </summary>
    [BindProperty]
    public int intRoomId { get; set; }
    private int _intRoomId;
    /// <summary>
    /// The room list is bound on POST too, so the posted form has to send it back or it arrives
    /// empty.
    /// </summary>
    [BindProperty]
    public List<SelectListItem> listRoomId { get; set; }
    private List<SelectListItem> _listRoomId;
    [BindProperty]
    public bool IsMultiDay { get; set; }
    private bool _IsMultiDay;
    [BindProperty]
    public string strStartDate { get; set; }
    private string _strStartDate;
    /// <summary>
    /// Date and times bind as strings, and nothing here parses or checks them.
    /// </summary>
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
    /// <summary>
    /// A per-form value that ties attachments uploaded before the post to this meeting.
    /// </summary>
    [BindProperty]
    public string? strTempGuid { get; set; }
    private string _strTempGuid;
    private string _strAttendee;
    private string _strGuest;
    private string _srtToId;
    public void OnGet()
    {

    }
    public void OnPost()
    {

    }
}
