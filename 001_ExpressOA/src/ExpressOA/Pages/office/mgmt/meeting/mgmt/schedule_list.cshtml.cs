/*
 * Lists a meeting's schedule rows for the id bound from the query string. GetTimeFormat lets the
 * view show each start and end time through XCommon.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Brasator.FlowCore.Office;
using static Brasator.FlowCore.Office.MeetingData;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.meeting.mgmt;
[Authorize]
public class schedule_listModel : PageModel
{
    private readonly IStringLocalizer<schedule_listModel> _stringLocalizer;

    public schedule_listModel(IStringLocalizer<schedule_listModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// SupportsGet lets ?id= bind on GET requests. Without it, the property would stay 0 whenever
    /// the page is loaded.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intMeetingId { get; set; }
    private long _intMeetingId;
    /// <summary>
    /// 会议的日程（按日期、开始时刻）
    /// </summary>
    public List<MeetingScheduleData> listSchedule;
    public void OnGet()
    {
        _intMeetingId = intMeetingId;
        listSchedule = MeetingScheduleDao.GetAll(_intMeetingId);
    }
    public string GetTimeFormat(string startTime, string endTime)
    {
        return XCommon.GetTimeFormat( startTime,  endTime);
    }
}
