/*
 * Shows a learning post to a section manager together with its attachments and comments, and lets
 * them add or delete comments. OnGet loads everything through ReadToManage. The delete and post
 * handlers call OnGet first and treat a non-null strPostTitle as proof that the post loaded, so a
 * failed read blocks any change. After a change, the comment table is read again so the page shows
 * the new state.
 */
using System.Data;
using System.Transactions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Code;

namespace ExpressOA.Pages.office.mgmt.cms.learning
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty]
        public string strContent { get; set; }

        public string strPostTitle;
        public string strDeptName;
        public string strUserName;
        public string strPostTime;
        public string strViewCount;
        public string strPostContent;
        public string strAttachment;
        public DataTable dtbCmsComment;
        public string strMessage;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }


        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Learning);

        public void OnGet()
        {
            System.Data.DataRow drPost = ExpressOA.Models.CmsPosts.ReadToManage(intPostId, intTypeId, out strMessage);
            if (drPost == null)
                return;
            strPostTitle = drPost["post_title"].ToString();
            strDeptName = drPost["dept_name"].ToString();
            strUserName = drPost["user_name"].ToString();
            // The cast needs create_time to hold a DateTime; a DBNull value would throw here.
            strPostTime = ((DateTime)drPost["create_time"]).ToString("yyyy-MM-dd HH:mm");
            strViewCount = drPost["view_count"].ToString();
            strPostContent = drPost["post_content"].ToString();
            strAttachment = ExpressOA.Models.CmsPosts.FileListHtml(intPostId);
            dtbCmsComment = ExpressOA.Models.CmsPosts.Comments(intPostId);
        }
        public void OnGetDeleteReply()
        {
            OnGet();
            // comment_id comes from the query string, and a value that isn't numeric skips the
            // delete. The list is reloaded only when DeleteComment returns more than zero.
            if (strPostTitle != null && long.TryParse(Request.Query["comment_id"], out long lngCommentId) && ExpressOA.Models.CmsPosts.DeleteComment(intPostId, lngCommentId) > 0)
                dtbCmsComment = ExpressOA.Models.CmsPosts.Comments(intPostId);
        }

        public void OnPost()
        {
            OnGet();
            // Blank or whitespace-only comments are ignored without a message.
            if (strPostTitle == null || string.IsNullOrWhiteSpace(strContent))
                return;
            ExpressOA.Models.CmsPosts.AddComment(intPostId, strContent, HttpContext.Connection.RemoteIpAddress?.ToString());
            dtbCmsComment = ExpressOA.Models.CmsPosts.Comments(intPostId);
        }

    }

}
