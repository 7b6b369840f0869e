using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore;
using static ExpressOA.Base.Init;
using static ExpressOA.Base.Lib;
using static ExpressOA.Code.LibCode;

namespace ExpressOA.Pages.init;

[Authorize]
public class elementModel : PageModel
{
    private readonly IStringLocalizer<elementModel> _stringLocalizer;
    private string strValue1;
    public string strHtmlText;

    /// <summary>
    /// The injected localizer is not stored, so _stringLocalizer stays null after construction.
    /// </summary>
    public elementModel(IStringLocalizer<elementModel> stringLocalizer)
    {
    }

    [BindProperty(Name = "action", SupportsGet = true)]
    public string? strAction { get; set; }

    public void OnGetAsync()
    {
    }

    // 刷新页面搜索框上方用户信息栏
    public void UpdateNavbarView()
    {
    }

    // 通知
    private string GetNotifications()
    {
        return null;
    }

    //流程
    private string GetFlowList()
    {
        return null;
    }

    //流程文本
    private string DisplayTitleItem(long runId, string titleItem)
    {
        // Takes the run id with a title item string; returns null.
        return null;
    }

    //公告
    private string GetAnnouncement()
    {
        return null;
    }

    //会议
    private string GetMeeting()
    {
        return null;
    }

    //信息
    private string GetNews()
    {
        return null;
    }

    //邮件
    private string GetEmail()
    {
        return null;
    }

    //日程
    private string GetCalendar()
    {
        return null;
    }

    //工作报告
    private string GetWorkReport()
    {
        return null;
    }

    //计划
    private string GetPlan()
    {
        return null;
    }

    //团队
    private string GetTeam()
    {
        return null;
    }


    public string TeamGetWorkflow(long teamId)
    {
        return null;
    }

    public string GetSchedule(long meetingId)
    {
        return null;
    }

    public string DisplayThumbnail(string postId, string attachmentId)
    {
        // Appends a trailing "|" when none is present, so "12" becomes "12|" while "12|34" stays
        // as is.
        if (!attachmentId.Contains("|")) attachmentId = attachmentId + "|";
        return null;
    }

    /// <summary>
    /// Returns an empty string rather than null, unlike most other builders in this class.
    /// </summary>
    public string HomePicture(string url, string attachmentId, string homePicture)
    {
        var strHomePage = "";
        // Same normalisation as for thumbnails: a value without "|" gets one appended, so
        // splitting on "|" always yields at least two parts.
        if (!homePicture.Contains("|")) homePicture = homePicture + "|";
        return strHomePage;
    }

    /// <summary>
    /// Returns an empty string for any team id, zero and negative included.
    /// </summary>
    public string GetTeamBar(long intTeamId)
    {
        var html = "";
        return html;
    }

    public string GetPlanBar(long intPlanId)
    {
        var html = "";
        return html;
    }
}
