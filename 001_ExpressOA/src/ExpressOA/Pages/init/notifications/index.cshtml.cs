/*
 * Shows the signed-in user's unread notifications, meaning those with remind_flag still true, and
 * marks them read one at a time or all at once. Reading one clears its flag and follows its link
 * when the link is local to the site. Reading all clears every flag and re-lists, so the list
 * shown comes back empty.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;

using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.init.notifications
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

		public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    		{
        		_stringLocalizer = stringLocalizer;
        	}
	public System.Data.DataTable dtbNotification;
	public string strMessage;

    /// <summary>
    /// 未读通知（remind_flag 为 true），新的在前
    /// </summary>
    public void OnGet()
    {
        dtbNotification = SqlHelper.ExecuteDataset(FlowCore.DbConfig.ConnectionString, CommandType.Text,
            "SELECT * FROM org_notification WHERE to_user_id = @to_user_id AND remind_flag ORDER BY notification_time DESC, notification_id DESC",
            new SqlParameter("@to_user_id", User.FindFirstValue(ClaimTypes.NameIdentifier))).Tables[0];
    }

    /// <summary>
    /// 标记一条通知（?id=）为已读，转到它的地址；没有地址时回到通知列表
    /// </summary>
    public ActionResult OnGetReadOne()
    {
        long.TryParse(Request.Query["id"], out long notificationId);
        // RETURNING gives back the URL only for a row this user owns; a wrong or foreign id
        // updates nothing and returns no rows.
        DataTable dtbRead = SqlHelper.ExecuteDataset(FlowCore.DbConfig.ConnectionString, CommandType.Text,
            "UPDATE org_notification SET remind_flag = false WHERE notification_id = @id AND to_user_id = @to_user_id RETURNING notification_url",
            new SqlParameter("@id", notificationId), new SqlParameter("@to_user_id", User.FindFirstValue(ClaimTypes.NameIdentifier))).Tables[0];
        string strUrl = dtbRead.Rows.Count > 0 ? GotoUrl(Convert.ToString(dtbRead.Rows[0]["notification_url"])) : "#";
        // The URL has already passed GotoUrl, so LocalRedirect only receives local paths; a "#"
        // result redirects back to this page instead.
        return strUrl == "#" ? RedirectToPage() : LocalRedirect(strUrl);
    }
    public void OnGetReadAll()
    {
        SqlHelper.ExecuteNonQuery(FlowCore.DbConfig.ConnectionString, CommandType.Text,
            "UPDATE org_notification SET remind_flag = false WHERE to_user_id = @to_user_id AND remind_flag",
            new SqlParameter("@to_user_id", User.FindFirstValue(ClaimTypes.NameIdentifier)));
        OnGet();
    }
	public string FormatTime(string noticeTime)
	{
		// Unparseable strings come back unchanged; parsed ones are shown as year-month-day
		// hour:minute.
		return DateTime.TryParse(noticeTime, out DateTime noticeDateTime) ? noticeDateTime.ToString("yyyy-MM-dd HH:mm") : noticeTime;
	}

	/// <summary>
	/// 站内地址原样返回，其他（空或站外）为 "#"
	/// </summary>
	public string GotoUrl(string strUrl)
	{
		return Url.IsLocalUrl(strUrl) ? strUrl : "#";
	}

	public string FormatNotificationContent(string zhContent, string content, string parameter)
	{
		return NotificationData.FormatContent(zhContent, content, parameter);
	}

	/// <summary>
	/// 关于工作的通知（workflow_id 为工作编号）：该工作的流程名；其他为空
	/// </summary>
	public string GetWorkflowName(string strRunId, string strNotificationType)
	{
		// A non-numeric run id, or one with no run row, gives an empty string.
		return long.TryParse(strRunId, out long lngRunId) ? Convert.ToString(FlowRunDao.SelectInfoByRunId(lngRunId).AsEnumerable().FirstOrDefault()?["flow_name"]) : "";
	}
}
}
