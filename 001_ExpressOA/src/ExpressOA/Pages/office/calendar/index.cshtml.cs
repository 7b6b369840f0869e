using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
#pragma warning disable

namespace ExpressOA.Pages.office.calendar;

/// <summary>
/// 日历主页
/// </summary>
[Authorize]
public class indexModel : PageModel
{
    /// <summary>
    /// 
    /// </summary>
    private readonly IStringLocalizer<indexModel> _stringLocalizer;
    /// <summary>
    /// 
    /// </summary>
    /// <param name="stringLocalizer"></param>
    /// <date>2022-09-03 10:52:18 星期二</date>
    public indexModel(IStringLocalizer<indexModel> stringLocalizer)  
    {  
        // Handlers on this page are chosen by the "handler" value; for example,
        // ?handler=EventsList runs OnGetEventsList and ?handler=AddEvent on a POST runs
        // OnPostAddEvent.
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// Bound on GET too, so event selection (?handler=SelectEvent&amp;longEventId=) sees the id.
    /// </summary>
    [BindProperty(SupportsGet = true)]
    public long longEventId { get; set; }
    /// <summary>
    /// Bound as a raw string; binding does no date parsing.
    /// </summary>
    [BindProperty]
    public string strInitialDate { get; set; } = null!;
    [BindProperty]
    public string strEventTitle { get; set; } = null!;
    /// <summary>
    /// Start and end arrive as raw text; binding does no time parsing and no start-before-end
    /// check.
    /// </summary>
    [BindProperty]
    public string strStartTime { get; set; } = null!;
    [BindProperty]
    public string strEndTime { get; set; } = null!;
    /// <summary>
    /// If a POST carries no IsAllDay value, binding leaves this at true rather than false.
    /// </summary>
    [BindProperty]
    public bool IsAllDay { get; set; } = true;
    /// <summary>
    /// Private fields start at their defaults on each request, since a page model is made per
    /// request.
    /// </summary>
    private long intCurrentUserId;
    private string strDeptIds = null!;
    private string strCompanyTerm = null!;
    private string strYearTerm = null!;
    private string strDayTerm = null!;
    private bool blIsPermit = false;
    /// <summary>
    /// 
    /// </summary>
    /// <date>2022-09-03 10:52:18 星期二</date>
    public void OnGet() { } // OnGet
    /// <summary>
    /// 
    /// </summary>
    /// <date>2021-10-05 10:52:18 星期二</date>
    public string MomentShortDatePattern() { return CultureInfo.CurrentUICulture.Name switch { "en-US" => "M/D/YYYY", _ => "D/M/YYYY", }; } // MomentShortDatePattern
    /// <summary>
    /// 
    /// </summary>
    /// <param name="strCulture"></param>
    /// <returns></returns>
    /// <date>2021-10-05 10:52:18 星期二</date>
    public string FormatCulture(string strCulture) { return strCulture switch { "zh-Hans" => "zh-cn", null => "en-US", _ => strCulture, }; } // FormatCulture
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    /// <date>2022-09-03 10:52:18 星期二</date>
    public ActionResult OnGetEventsList() { return new JsonResult(GetCommonBuilder().GetEventsList(new HostConfig(HttpContext).UserId)); } // OnGetEventsList
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public ActionResult OnGetSelectEvent() { return new JsonResult(GetCommonBuilder().GetEvent(longEventId)); } // OnGetSelectEvent

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    /// <date>2022-09-03 10:52:18 星期二</date>
    public ActionResult OnPostAddEvent() { return GetCommonBuilder().AddEvent(new HostConfig(HttpContext).UserId, strEventTitle, strStartTime, strEndTime, IsAllDay) > 0 ? RedirectToPage("/office/calendar/index") : BadRequest(_stringLocalizer["Enter a title and a valid start and end time."].Value); } // OnPostAddEvent
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    /// <date>2022-09-03 10:52:18 星期二</date>
    public ActionResult OnPostUpdateEvent() { return GetCommonBuilder().UpdateEvent(longEventId, strEventTitle, strStartTime, strEndTime, IsAllDay) ? RedirectToPage("/office/calendar/index") : BadRequest(_stringLocalizer["The event does not exist, or the title or time is not valid."].Value); } // OnPostUpdateEvent
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    /// <date>2022-09-03 10:52:18 星期二</date>
    public ActionResult OnPostDeleteEvent() { return GetCommonBuilder().DeleteEvent(longEventId) ? RedirectToPage("/office/calendar/index") : NotFound(); } // OnPostDeleteEvent
    /// <summary>
    /// 日程公用方法（模块 calendar）
    /// </summary>
    private CommonBuilder GetCommonBuilder() => new(new HostConfig(HttpContext), "calendar", "Default");
    
} // end class
