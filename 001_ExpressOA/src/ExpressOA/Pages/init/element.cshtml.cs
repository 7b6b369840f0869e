using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Security.Claims;
using System.Text;
using Belsalia.FlowCore;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Pages.init;

[Authorize]
public class elementModel : PageModel
{
    private readonly IStringLocalizer<elementModel> _stringLocalizer;
    private string strValue1;
    public string strHtmlText;

    /// <summary>
    /// 保存注入的本地化服务
    /// </summary>
    public elementModel(IStringLocalizer<elementModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "action", SupportsGet = true)]
    public string? strAction { get; set; }

    /// <summary>
    /// 按 action 生成门户小部件；尚未在系统中的模块（流程、公告、会议、信息、邮件、日程、工作报告、计划、团队）为空
    /// </summary>
    public void OnGetAsync()
    {
        strHtmlText = strAction switch
        {
            "notifications" => GetNotifications(),
            "flow" => GetFlowList(),
            "announcement" => GetAnnouncement(),
            "meeting" => GetMeeting(),
            "news" => GetNews(),
            "email" => GetEmail(),
            "calendar" => GetCalendar(),
            "workreport" => GetWorkReport(),
            "plan" => GetPlan(),
            "team" => GetTeam(),
            _ => null
        };
    }

    // 刷新页面搜索框上方用户信息栏
    public void UpdateNavbarView()
    {
    }

    // 通知
    private string GetNotifications()
    {
        DataTable dtbNotification = SqlHelper.ExecuteDataset(FlowCore.DbConfig.ConnectionString, CommandType.Text,
            "SELECT * FROM org_notification WHERE to_user_id = @to_user_id AND remind_flag ORDER BY notification_time DESC, notification_id DESC LIMIT @limit",
            new SqlParameter("@to_user_id", User.FindFirstValue(ClaimTypes.NameIdentifier)), new SqlParameter("@limit", new SystemConfig().PageSize)).Tables[0];
        StringBuilder sbHtml = new StringBuilder("<ul class=\"notifications\">");
        foreach (DataRow drNotification in dtbNotification.Rows)
        {
            sbHtml.Append("<li><a href=\"/init/notifications?handler=ReadOne&amp;id=" + drNotification["notification_id"] + "\">");
            sbHtml.Append(HtmlEncoder.Default.Encode(NotificationData.FormatContent(Convert.ToString(drNotification["notification_zh_content"]),
                Convert.ToString(drNotification["notification_content"]), Convert.ToString(drNotification["notification_parameter"]))));
            sbHtml.Append("</a> <time>" + ((DateTime)drNotification["notification_time"]).ToString("yyyy-MM-dd HH:mm") + "</time></li>");
        }
        return sbHtml.Append("</ul>").ToString();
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
