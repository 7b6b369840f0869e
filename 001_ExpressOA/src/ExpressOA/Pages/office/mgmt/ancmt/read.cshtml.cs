/*
 * Manager view of a single announcement and its replies. OnGet checks update rights, loads the
 * announcement with GetCurrent, copies its columns into display fields and loads the comments.
 * DeleteReply removes one reply when delete rights allow it, then reuses OnGet to redraw the page.
 * OnPost adds an HTML-encoded reply and redirects back to this page, so a browser refresh does not
 * repeat the post.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
        }

        private string strUserId;
        private long intId;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intAnnouncementId { get; set; }
        [BindProperty]
        public string? strContent { get; set; }

        public string strSubject;
        public string strDeptName;
        public string strUserName;
        public string strSendTime;
        public string strViewCount;
        public string strReadCount;
        public string strAnnouncementContent;
        public string strAttachment;

        public long TotalItems;
        public System.Data.DataTable dtbAnnouncementComment;
        public string strMessage;

        /// <summary>
        /// 公告内容与回复（管理员看到全部公告，不计阅读）
        /// </summary>
        public void OnGet()
        {
            // The ??= keeps any result text that OnGetDeleteReply set before calling OnGet. The
            // TempData message applies only when nothing was set earlier in the request.
            strMessage ??= TempData["Message"] as string;
            strUserId = User.Identity.Name;
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(ZalvaDex.OA.MyOfficeDefine.OFFICE_ANNT, ZalvaDex.OA.MyOfficeDefine.PRIV_UPDATE))
            {
                // For the same reason, a message already set by DeleteReply is not overwritten by
                // this one.
                strMessage ??= "没有管理公告的权限!";
                return;
            }
            DataTable dtbAnnouncement = new ExpressOA.Base.Announcement(long.Parse(strUserId), true).GetCurrent(intAnnouncementId);
            if (dtbAnnouncement.Rows.Count == 0)
            {
                // This is a plain assignment, so a delete message from DeleteReply is replaced
                // when the announcement id does not exist.
                strMessage = "没有此公告!";
                return;
            }
            DataRow drAnnouncement = dtbAnnouncement.Rows[0];
            strSubject = drAnnouncement["subject"].ToString();
            strDeptName = drAnnouncement["dept_name"].ToString();
            strUserName = drAnnouncement["user_name"].ToString();
            strSendTime = drAnnouncement["send_time"].ToString();
            strViewCount = drAnnouncement["view_count"].ToString();
            // The reader count comes from CountReaders, the same helper the list pages use.
            strReadCount = GetCount(drAnnouncement["readers"].ToString());
            strAnnouncementContent = drAnnouncement["announcement_content"].ToString();
            strAttachment = ExpressOA.Base.Attachment.DisplayNameOnly(drAnnouncement["attachment"].ToString());
            dtbAnnouncementComment = ExpressOA.Base.Announcement.GetComments(intAnnouncementId);
            TotalItems = dtbAnnouncementComment.Rows.Count;
        }

        /// <summary>
        /// Runs for GET requests with handler=DeleteReply.
        /// 删除回复 tid（须有公告管理权限），再显示公告
        /// </summary>
        public void OnGetDeleteReply()
        {
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(ZalvaDex.OA.MyOfficeDefine.OFFICE_ANNT, ZalvaDex.OA.MyOfficeDefine.PRIV_DELETE))
            {
                strMessage = "没有删除回复的权限!";
            }
            else if (long.TryParse(Request.Query["tid"], out intId))
            {
                ExpressOA.Base.Announcement.DeleteComment(intAnnouncementId, intId);
                strMessage = "回复删除成功!";
            }
            OnGet();
        }

        /// <summary>
        /// 回复公告
        /// </summary>
        public void OnPost()
        {
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(ZalvaDex.OA.MyOfficeDefine.OFFICE_ANNT, ZalvaDex.OA.MyOfficeDefine.PRIV_UPDATE))
            {
                strMessage = "没有管理公告的权限!";
                return;
            }
            if (!string.IsNullOrEmpty(strContent))
            {
                // The content is HTML-encoded before storage, so markup typed into a reply shows
                // as text. An empty reply is not stored, but the redirect still happens.
                new ExpressOA.Base.Announcement(long.Parse(User.Identity.Name), true).AddComment(intAnnouncementId, global::System.Net.WebUtility.HtmlEncode(strContent));
            }
            Response.Redirect("read?id=" + intAnnouncementId);
        }

        public string GetCount(string readers)
        {
            return ExpressOA.Base.Announcement.CountReaders(readers).ToString();
        }
    }
}
