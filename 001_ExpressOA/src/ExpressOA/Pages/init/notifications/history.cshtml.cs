/*
 * Lists every notification addressed to the signed-in user, newest first, one page at a time, and
 * lets the user delete one notification or all of them. The user id comes from the NameIdentifier
 * claim and scopes every query. Both delete handlers delete first and then call OnGet, so the
 * response shows the refreshed page.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;

using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Belsalia.FlowCore;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.init.notifications
{
    [Authorize]
    public class historyModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        private long currentPage;
    	public long TotalItems;
    	public int PageSize;
	    public string strPager;
        [BindProperty(Name="pager",SupportsGet=true)]
        public long CurrentPage {get;set;}
        /// <summary>
        /// 总页数（按 PageSize 计）
        /// </summary>
        public long TotalPages
        {get{
             // This is ceiling division: 45 items at 20 per page give (45 + 19) / 20 = 3 pages. A
             // PageSize of 0 or less yields 0 pages.
             return PageSize > 0 ? (TotalItems + PageSize - 1) / PageSize : 0L;
        }}
	public System.Data.DataTable dtbNotification;
	public string strMessage;

		public historyModel(IStringLocalizer<indexModel> stringLocalizer)
    		{
        		_stringLocalizer = stringLocalizer;
        	}
        /// <summary>
        /// 全部通知，按页显示（页号超出时取最后一页）
        /// </summary>
        public void OnGet()
        {
            SystemConfig systemConfig = new SystemConfig();
            string strToUserId = User.FindFirstValue(ClaimTypes.NameIdentifier);
            PageSize = systemConfig.PageSize;
            // PageSize and TotalItems must be set before the clamp below, because TotalPages reads
            // both.
            TotalItems = Convert.ToInt64(SqlHelper.ExecuteScalar(FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT count(*) FROM org_notification WHERE to_user_id = @to_user_id", new SqlParameter("@to_user_id", strToUserId)));
            // A requested page 7 of 3 becomes 3. With no notifications, TotalPages is 0, so Min
            // gives 0 and Max lifts it to 1.
            CurrentPage = Math.Max(1, Math.Min(CurrentPage, TotalPages));
            AppPager pager = new AppPager(TotalItems, CurrentPage, PageSize, systemConfig.MaxPages);
            strPager = pager.GetPagerBar("/init/notifications/history");
            // The notification_id tie-break keeps the order fixed when times are equal, so rows do
            // not shift between pages. pager.StartIndex supplies the OFFSET.
            dtbNotification = SqlHelper.ExecuteDataset(FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT * FROM org_notification WHERE to_user_id = @to_user_id ORDER BY notification_time DESC, notification_id DESC LIMIT @limit OFFSET @offset",
                new SqlParameter("@to_user_id", strToUserId), new SqlParameter("@limit", PageSize), new SqlParameter("@offset", pager.StartIndex)).Tables[0];
        }
    public void OnGetDelAll()
    {
        SqlHelper.ExecuteNonQuery(FlowCore.DbConfig.ConnectionString, CommandType.Text,
            "DELETE FROM org_notification WHERE to_user_id = @to_user_id", new SqlParameter("@to_user_id", User.FindFirstValue(ClaimTypes.NameIdentifier)));
        OnGet();
    }
    /// <summary>
    /// 删除一条通知（?id=）
    /// </summary>
    public void OnGetDelOne()
    {
        // A missing or non-numeric id leaves notificationId at 0, which is still passed to the
        // DELETE; the to_user_id condition limits the delete to the caller's own rows.
        long.TryParse(Request.Query["id"], out long notificationId);
        SqlHelper.ExecuteNonQuery(FlowCore.DbConfig.ConnectionString, CommandType.Text,
            "DELETE FROM org_notification WHERE notification_id = @id AND to_user_id = @to_user_id",
            new SqlParameter("@id", notificationId), new SqlParameter("@to_user_id", User.FindFirstValue(ClaimTypes.NameIdentifier)));
        OnGet();
    }
	public string FormatTime(string noticeTime)
	{
		// Strings that do not parse as a date are returned unchanged.
		return DateTime.TryParse(noticeTime, out DateTime noticeDateTime) ? noticeDateTime.ToString("yyyy-MM-dd HH:mm") : noticeTime;
	}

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
		// A non-numeric run id gives "". A numeric id with no matching run gives null from
		// FirstOrDefault, which Convert.ToString also turns into "".
		return long.TryParse(strRunId, out long lngRunId) ? Convert.ToString(FlowRunDao.SelectInfoByRunId(lngRunId).AsEnumerable().FirstOrDefault()?["flow_name"]) : "";
	}
    }
}
