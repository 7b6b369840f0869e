/*
 * Shows one announcement with its replies and accepts new replies to it. OnGet checks that the
 * current user can see the announcement and bumps its view count. It then reloads the announcement
 * so the shown count includes this visit, and copies its columns into strings for the page. OnPost
 * stores a reply only when the same check admits the announcement, then redirects back to the GET,
 * which reloads the reply list.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.ancmt
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;
        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intAnnouncementId { get; set; }

        [BindProperty]
        public string strContent { get; set; } = null;

        private long lngValue;

        private string strText;

        public string strSubject;

        public string strDeptName;

        public string strUserName;

        public string strSendTime;

        public string strViewCount;

        public string strReadCount;

        public string strAnnouncementContent;

        public string strAttachment;

        public long TotalItems = 0L;

        public DataTable dtbAnnouncementComment;

        public string strMessage;

        /// <summary>
        /// 阅读公告（计入阅读），列出回复；不是发给当前用户或不在发布期内的公告回到列表
        /// </summary>
        public void OnGet()
        {
            strMessage = TempData["Message"] as string;
            lngValue = long.Parse(User.Identity.Name);
            var announcement = new ExpressOA.Base.Announcement(lngValue);
            DataTable dtbAnnouncement = announcement.GetCurrent(intAnnouncementId);
            if (dtbAnnouncement.Rows.Count == 0)
            {
                // TempData survives the redirect, so index.cshtml.cs reads this text into its own
                // strMessage on the next request.
                TempData["Message"] = "没有浏览此公告的权限!";
                Response.Redirect("index");
                return;
            }
            announcement.UpdateViewCount(intAnnouncementId);

            // The row is fetched again after UpdateViewCount so that view_count already counts
            // this visit. Reusing the first table would show the old value.
            DataRow drAnnouncement = announcement.GetCurrent(intAnnouncementId).Rows[0];
            strSubject = drAnnouncement["subject"].ToString();
            strDeptName = drAnnouncement["dept_name"].ToString();
            strUserName = drAnnouncement["user_name"].ToString();
            strSendTime = drAnnouncement["send_time"].ToString();
            strViewCount = drAnnouncement["view_count"].ToString();
            strText = drAnnouncement["readers"].ToString();
            // The read count is derived from the text of the readers column, not read from a count
            // column.
            strReadCount = ExpressOA.Base.Announcement.CountReaders(strText).ToString();
            strAnnouncementContent = drAnnouncement["announcement_content"].ToString();
            strAttachment = ExpressOA.Base.Attachment.DisplayNameOnly(drAnnouncement["attachment"].ToString());

            dtbAnnouncementComment = ExpressOA.Base.Announcement.GetComments(intAnnouncementId);
            TotalItems = dtbAnnouncementComment.Rows.Count;
        }

        /// <summary>
        /// 回复公告（只能回复看得到的公告）
        /// </summary>
        public void OnPost()
        {
            var announcement = new ExpressOA.Base.Announcement(long.Parse(User.Identity.Name));
            // A reply needs non-empty content and exactly one visible row. Empty content or a
            // hidden announcement falls through to the redirect with nothing stored.
            if (!string.IsNullOrEmpty(strContent) && announcement.GetCurrent(intAnnouncementId).Rows.Count == 1)
            {
                // Content is HTML-encoded before storage, so "<b>" is saved as "&lt;b&gt;".
                announcement.AddComment(intAnnouncementId, global::System.Net.WebUtility.HtmlEncode(strContent));
            }
            Response.Redirect("read?id=" + intAnnouncementId);
        }
    }
}
