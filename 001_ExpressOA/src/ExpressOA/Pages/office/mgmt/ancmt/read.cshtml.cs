using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    /// <summary>
    /// Posts here need an antiforgery token; the delete-reply handler is a GET and does not.
    /// </summary>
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

        /// <summary>
        /// Bound from "id" in the query string, so links open the announcement by number.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intAnnouncementId { get; set; }
        /// <summary>
        /// Bound only on post, where it carries the comment text.
        /// </summary>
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

        public void OnGet()
        {
        }

        /// <summary>
        /// Runs for GET requests with handler=DeleteReply.
        /// </summary>
        public void OnGetDeleteReply()
        {
        }

        public void OnPost()
        {
        }

        public string GetCount(string readers)
        {
            return null!;
        }
    }
}
