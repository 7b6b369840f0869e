/*
 * Shows one announcement to the signed-in user on the mobile web. OnGet parses the user id from
 * the identity name and asks Announcement.GetCurrent for the row. If the result is empty, it sets
 * an access message and stops. Otherwise it raises the view count and copies the subject, sender,
 * send time, content and attachment display names into public fields.
 */
#pragma warning disable CA1806

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.mobile.web.office.ancmt;

[Authorize]
public class readModel : PageModel
{
    private readonly IStringLocalizer<readModel> _stringLocalizer;
    public readModel(IStringLocalizer<readModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "id", SupportsGet = true)]
    public int intAnnouncementId { get; set; }

    int intUserId;
    public string strSubject;

    public string strUserName;

    public string strSendTime;

    public string strAnnouncementAttach;

    public string strAnnouncementContent;

    public string strMenu;
    public string strMessage;

    /// <summary>
    /// 页面加载
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnGet()
    {
        // 只能阅读发给自己、在发布期内的公告；阅读计入阅读数
        intUserId = int.Parse(User.Identity.Name);
        var announcement = new ExpressOA.Base.Announcement(intUserId);
        DataTable dtbAnnouncement = announcement.GetCurrent(intAnnouncementId);
        if (dtbAnnouncement.Rows.Count == 0)
        {
            strMessage = "没有浏览此公告的权限!";
            return;
        }
        // The count rises only after a row was found, so a refused request never raises it. It
        // also rises before the fields below are copied.
        announcement.UpdateViewCount(intAnnouncementId);
        DataRow drAnnouncement = dtbAnnouncement.Rows[0];
        strSubject = drAnnouncement["subject"].ToString();
        strUserName = drAnnouncement["user_name"].ToString();
        // send_time is turned into text with ToString(), so its format follows the current culture
        // rather than a fixed pattern.
        strSendTime = drAnnouncement["send_time"].ToString();
        strAnnouncementContent = drAnnouncement["announcement_content"].ToString();
        // Attachment.DisplayNameOnly turns the stored attachment value into names for display.
        strAnnouncementAttach = ExpressOA.Base.Attachment.DisplayNameOnly(drAnnouncement["attachment"].ToString());
    }
}
