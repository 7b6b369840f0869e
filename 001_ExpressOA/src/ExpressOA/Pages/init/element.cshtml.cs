/*
 * Builds one portal widget as an HTML string for the signed-in user, chosen by the "action" value
 * and kept in strHtmlText. Most builders fetch the user's rows (workflows, announcements,
 * meetings, news, unread mail, calendar events, work reports, plans, teams) and hand them to
 * DisplayList with three lambdas for the link, the link text and the HTML that follows it.
 * GetNotifications writes its own list. The user is identified either by parsing
 * User.Identity.Name as a number or by the NameIdentifier claim, depending on the source.
 * SystemConfig.PageSize caps the number of items in every widget.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Globalization;
using System.Security.Claims;
using System.Text;
using Belsalia.FlowCore;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Office;
using Microsoft.Data.SqlClient;
using VDMS.Workflow.Library;

namespace ExpressOA.Pages.init;

[Authorize]
public class elementModel : PageModel
{
    private readonly IStringLocalizer<elementModel> _stringLocalizer;
    private string strValue1;
    /// <summary>
    /// Holds the widget markup produced by OnGetAsync, or null when the action matches no widget.
    /// </summary>
    public string strHtmlText;

    /// <summary>
    /// 保存注入的本地化服务
    /// </summary>
    public elementModel(IStringLocalizer<elementModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// SupportsGet lets the "action" value bind from the query string on GET requests.
    /// </summary>
    [BindProperty(Name = "action", SupportsGet = true)]
    public string? strAction { get; set; }

    /// <summary>
    /// 按 action 生成门户小部件：当前用户最新的通知、待办工作、公告、会议、信息、未读邮件、日程、收到的工作报告、计划、团队
    /// </summary>
    public void OnGetAsync()
    {
        // A missing or unknown action falls to the discard case, so strHtmlText stays null.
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
        // Fetches the user's notifications with remind_flag set, newest first, with ties broken by
        // the higher id, and at most PageSize rows; with a PageSize of 10, only the ten newest are
        // shown.
        DataTable dtbNotification = SqlHelper.ExecuteDataset(FlowCore.DbConfig.ConnectionString, CommandType.Text,
            "SELECT * FROM org_notification WHERE to_user_id = @to_user_id AND remind_flag ORDER BY notification_time DESC, notification_id DESC LIMIT @limit",
            new SqlParameter("@to_user_id", User.FindFirstValue(ClaimTypes.NameIdentifier)), new SqlParameter("@limit", new SystemConfig().PageSize)).Tables[0];
        StringBuilder sbHtml = new StringBuilder("<ul class=\"notifications\">");
        foreach (DataRow drNotification in dtbNotification.Rows)
        {
            // The id comes straight from the row and opens that notification through the ReadOne
            // handler.
            sbHtml.Append("<li><a href=\"/init/notifications?handler=ReadOne&amp;id=" + drNotification["notification_id"] + "\">");
            // The display text comes from NotificationData.FormatContent using the three content
            // columns, and is HTML-encoded because it is stored data.
            sbHtml.Append(HtmlEncoder.Default.Encode(NotificationData.FormatContent(Convert.ToString(drNotification["notification_zh_content"]),
                Convert.ToString(drNotification["notification_content"]), Convert.ToString(drNotification["notification_parameter"]))));
            // The direct cast needs a real DateTime; a DBNull notification_time would throw
            // InvalidCastException.
            sbHtml.Append("</a> <time>" + ((DateTime)drNotification["notification_time"]).ToString("yyyy-MM-dd HH:mm") + "</time></li>");
        }
        return sbHtml.Append("</ul>").ToString();
    }

    /// <summary>
    /// 小部件列表（至多 PageSize 项）：每项链接到打开它的页面，文字经 HTML 编码，其后为 extra 给出的 HTML
    /// </summary>
    private static string DisplayList(string strClass, IEnumerable<DataRow> rows, Func<DataRow, string> url, Func<DataRow, string> text, Func<DataRow, string> extra)
    {
        // strClass is written without encoding; every caller passes a fixed literal.
        StringBuilder sbHtml = new StringBuilder("<ul class=\"" + strClass + "\">");
        // Take enforces the PageSize cap even when the source returns more rows.
        foreach (DataRow dr in rows.Take(new SystemConfig().PageSize))
        {
            // The URL and text are encoded, but extra is inserted as is, so it must already be
            // valid HTML.
            sbHtml.Append("<li><a href=\"" + HtmlEncoder.Default.Encode(url(dr)) + "\">" + HtmlEncoder.Default.Encode(text(dr)) + "</a> " + extra(dr) + "</li>");
        }
        return sbHtml.Append("</ul>").ToString();
    }

    // 时间（yyyy-MM-dd HH:mm）
    private static Func<DataRow, string> Time(string strColumn)
    {
        // Dates are formatted as yyyy-MM-dd HH:mm; any other value is converted and encoded, and
        // DBNull becomes an empty time element.
        return dr => "<time>" + (dr[strColumn] is DateTime dtmTime ? dtmTime.ToString("yyyy-MM-dd HH:mm") : HtmlEncoder.Default.Encode(Convert.ToString(dr[strColumn]))) + "</time>";
    }

    //流程
    private string GetFlowList()
    {
        // Lists workflows for the user name in the current UI culture; Trim drops the trailing
        // space when the title item is empty.
        return DisplayList("flow", WorkflowCore.List(User.Identity.Name, CultureInfo.CurrentUICulture.Name).AsEnumerable(), dr => "/flow/list/get?id=" + dr["run_id"],
            dr => (dr["run_name"] + " " + DisplayTitleItem(Convert.ToInt64(dr["run_id"]), Convert.ToString(dr["title_item"]))).Trim(),
            Time("receive_time"));
    }

    //流程文本
    private string DisplayTitleItem(long runId, string titleItem)
    {
        return WorkflowCore.DisplayTitleItem(runId, titleItem);
    }

    //公告
    private string GetAnnouncement()
    {
        // Requests page 1 with PageSize rows and empty filter strings.
        return DisplayList("announcement", new ExpressOA.Base.Announcement(long.Parse(User.Identity.Name)).GetAnnouncements(1, new SystemConfig().PageSize, "", "", "").AsEnumerable(),
            dr => "/office/ancmt/read?id=" + dr["announcement_id"], dr => Convert.ToString(dr["subject"]), Time("send_time"));
    }

    //会议
    private string GetMeeting()
    {
        // The trailing HTML is the meeting's schedule from GetSchedule rather than a time element.
        return DisplayList("meeting", new MeetingService().GetMyMeetings(User.Identity.Name, 0).AsEnumerable(), dr => "/office/meeting/info?id=" + dr["meeting_id"],
            dr => Convert.ToString(dr["title"]), dr => GetSchedule(Convert.ToInt64(dr["meeting_id"])));
    }

    //信息
    private string GetNews()
    {
        return DisplayList("news", new ExpressOA.Base.News(long.Parse(User.Identity.Name)).GetNews(1, new SystemConfig().PageSize, "", "", "", "", "", "").AsEnumerable(),
            dr => "/office/news/read?id=" + dr["fid"], dr => Convert.ToString(dr["fsubject"]), Time("fsendtime"));
    }

    //邮件
    private string GetEmail()
    {
        // Only receipts for this user that are neither deleted nor read are selected, newest mail
        // first.
        DataTable dtbEmail = SqlHelper.ExecuteDataset(FlowCore.DbConfig.ConnectionString, CommandType.Text,
            "SELECT e.id, e.title, e.send_time FROM org_email_receipt r JOIN org_email e ON e.id = r.parent_id WHERE r.to_userid = @uid AND r.delete_flag = '0' AND r.read_flag = '0'" +
            " ORDER BY e.send_time DESC, r.id DESC LIMIT @limit",
            new SqlParameter("@uid", long.Parse(User.Identity.Name)), new SqlParameter("@limit", new SystemConfig().PageSize)).Tables[0];
        return DisplayList("email", dtbEmail.AsEnumerable(), dr => "/office/email/read?id=" + dr["id"], dr => Convert.ToString(dr["title"]), Time("send_time"));
    }

    //日程
    private string GetCalendar()
    {
        // Reverse runs before DisplayList's Take, so the last rows of SelectByUserId's order are
        // shown. With 30 rows and a PageSize of 10, rows 30 down to 21 appear.
        return DisplayList("calendar", OfficeCalendarDao.SelectByUserId(User.FindFirstValue(ClaimTypes.NameIdentifier)).AsEnumerable().Reverse(),
            dr => "/office/calendar/index?handler=SelectEvent&longEventId=" + dr["event_id"], dr => Convert.ToString(dr["event_title"]), Time("start_time"));
    }

    //工作报告
    private string GetWorkReport()
    {
        // Receives the total count through SelectPaged's ref parameter.
        long lngTotalNew = 0;
        return DisplayList("workreport", WorkReportDao.SelectPaged(new SystemConfig().PageSize, 1, false, User.Identity.Name, ref lngTotalNew).AsEnumerable(),
            dr => "/office/workreport/read?id=" + dr["report_id"], dr => Convert.ToString(dr["report_title"]), Time("report_time"));
    }

    //计划
    private string GetPlan()
    {
        return DisplayList("plan", new ExpressOA.Plan(long.Parse(User.Identity.Name)).GetPlan(new SystemConfig().PageSize, 0).AsEnumerable(),
            dr => "/office/plan/content?id=" + dr["fid"], dr => Convert.ToString(dr["fname"]), Time("fcreatedate"));
    }

    //团队
    private string GetTeam()
    {
        // Calls SAQueryTeam with the user id, empty name and content filters, and null dates, and
        // names the result table QueryTeam.
        DataTable dtbTeam = DBMySQL.RunProcedureDT(DBMySQL.Conn, "SAQueryTeam", new IDataParameter[] { DBMySQL.MakeParam("UserId", DbType.Int64, 0, User.Identity.Name),
            DBMySQL.MakeParam("Name", DbType.String, 50, ""), DBMySQL.MakeParam("TeamContent", DbType.String, 10000, ""), DBMySQL.MakeParam("BeginDate", DbType.DateTime, 0, null),
            DBMySQL.MakeParam("EndDate", DbType.DateTime, 0, null) }, "QueryTeam");
        return DisplayList("team", dtbTeam.AsEnumerable(), dr => "/office/team/work?id=" + dr["id"], dr => Convert.ToString(dr["name"]), Time("createdate"));
    }


    public string TeamGetWorkflow(long teamId)
    {
        return null;
    }

    /// <summary>
    /// Its result is placed unencoded after each meeting link.
    /// </summary>
    public string GetSchedule(long meetingId)
    {
        return MeetingData.GetSchedule(meetingId);
    }

    public string DisplayThumbnail(string postId, string attachmentId)
    {
        if (!attachmentId.Contains("|")) attachmentId = attachmentId + "|";
        return null;
    }

    public string HomePicture(string url, string attachmentId, string homePicture)
    {
        var strHomePage = "";
        if (!homePicture.Contains("|")) homePicture = homePicture + "|";
        return strHomePage;
    }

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
