/*
 * Search page for managers over all announcements. OnGet only shows a message left in TempData.
 * OnPost checks update rights, then fetches the total and the matching rows using the subject and
 * time range posted from the form. Helper methods format each row in the view: the reader count, a
 * marker for announcements the current user has not read, names, and attachment names.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
        }

        [BindProperty]
        public string? strSubject { get; set; }
        [BindProperty]
        public string? strBeginTime { get; set; }
        [BindProperty]
        public string? strEndTime { get; set; }

        private string strUserId = null!;
        private string? strQuery;
        private string? strDeptId;

        public bool isPost;

        public long TotalItems;

        public System.Data.DataTable dtbAnnouncement;

        public string strMessage;

        public void OnGet()
        {
            strMessage = TempData["Message"] as string;
        }

        /// <summary>
        /// 按标题与开始日期查询全部公告
        /// </summary>
        public void OnPost()
        {
            strUserId = User.Identity.Name;
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(ZalvaDex.OA.MyOfficeDefine.OFFICE_ANNT, ZalvaDex.OA.MyOfficeDefine.PRIV_UPDATE))
            {
                strMessage = "没有管理公告的权限!";
                return;
            }
            // Set only after the rights check, so a refused search renders as if nothing was
            // posted.
            isPost = true;
            var announcement = new ExpressOA.Base.Announcement(long.Parse(strUserId), true);
            TotalItems = announcement.GetTotalItem(strSubject, strBeginTime, strEndTime);
            // Passes 0 for both page and page size, where the paged index page passes real values.
            // TotalItems comes from a separate call using the same filters.
            dtbAnnouncement = announcement.GetAnnouncements(0, 0, strSubject, strBeginTime, strEndTime);
            if (dtbAnnouncement.Rows.Count == 0)
            {
                strMessage = "没有符合条件的记录!";
            }
        }

        public string GetCount(string readers)
        {
            return ExpressOA.Base.Announcement.CountReaders(readers).ToString();
        }

        public string GetNew(string readers)
        {
            // Wrapping both the list and the id in commas makes the match whole-entry. For readers
            // "12,34" and user 3, ",12,34," does not contain ",3,", so the icon is shown. User 34
            // does match and gets an empty string.
            return (("," + readers + ",").IndexOf("," + User.Identity.Name + ",") > -1) ? "" : "&nbsp;<span class=\"bx bx-store\"></span>";
        }

        public string GetUserNames(string userIds)
        {
            return ExpressOA.Base.Announcement.GetUserNames(userIds);
        }

        public string GetDeptNames(string deptIds)
        {
            return ExpressOA.Base.Announcement.GetDeptNames(deptIds);
        }

        public string DisplayAttachment(string attachmentId)
        {
            return ExpressOA.Base.Attachment.DisplayNameOnly(attachmentId);
        }
    }
}
