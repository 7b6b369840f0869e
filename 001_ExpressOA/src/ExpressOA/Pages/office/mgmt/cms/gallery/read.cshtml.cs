/*
 * Shows a gallery post with its attachments and comments to a user who may manage it, and handles
 * adding and deleting comments. OnGet loads the post through ReadToManage and fills the display
 * fields. OnPost and OnGetDeleteReply both call OnGet first and treat a null strPostTitle as a
 * failed load, so neither one changes comments on a post that was not loaded. After a successful
 * change, the comment table is read again so the page shows the new state.
 */
using System.Web;
using System.Data;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

using Amazon.S3.Model;

using Amazon.S3;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.office.mgmt.cms.gallery
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        long intPostIdValue = 0;

        string strCulture;

        public string strPostTitle;
        public string strDeptName;
        public string strUserName;
        public string strPostTime;
        public string strViewCount;
        public string strPostContent;
        public string strAttachment;

        public DataTable dtbCmsComment;
        public string strMessage;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty]
        public string strContent { get; set; }


        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Gallery);

        public void OnGet()
        {
            System.Data.DataRow drPost = ExpressOA.Models.CmsPosts.ReadToManage(intPostId, intTypeId, out strMessage);
            if (drPost == null)
                return;
            strPostTitle = drPost["post_title"].ToString();
            strDeptName = drPost["dept_name"].ToString();
            strUserName = drPost["user_name"].ToString();
            // create_time is cast directly to DateTime, so a DBNull value would throw
            // InvalidCastException. The format gives minute precision on a 24-hour clock.
            strPostTime = ((DateTime)drPost["create_time"]).ToString("yyyy-MM-dd HH:mm");
            strViewCount = drPost["view_count"].ToString();
            strPostContent = drPost["post_content"].ToString();
            strAttachment = ExpressOA.Models.CmsPosts.FileListHtml(intPostId);
            dtbCmsComment = ExpressOA.Models.CmsPosts.Comments(intPostId);
        }

        public string DisplayWithImagePreview(string userId, string attachmentId, string currentCulture)
        {
            // attachmentId is parsed as the post id, and each image source is wrapped in its own
            // img tag. A value that does not parse yields an empty string.
            return long.TryParse(attachmentId, out long lngPostId) ? string.Concat(ExpressOA.Models.CmsPosts.Images(lngPostId).Select(src => "<img src=\"" + src + "\" />")) : "";
        }


        public void OnGetDeleteReply()
        {
            OnGet();
            // comment_id must parse as a long. Comments are reread only when DeleteComment reports
            // more than 0; otherwise the table loaded by OnGet stands.
            if (strPostTitle != null && long.TryParse(Request.Query["comment_id"], out long lngCommentId) && ExpressOA.Models.CmsPosts.DeleteComment(intPostId, lngCommentId) > 0)
                dtbCmsComment = ExpressOA.Models.CmsPosts.Comments(intPostId);
        }

        public void OnPost()
        {
            OnGet();
            // Blank or whitespace-only comment text is ignored without any message.
            if (strPostTitle == null || string.IsNullOrWhiteSpace(strContent))
                return;
            ExpressOA.Models.CmsPosts.AddComment(intPostId, strContent, HttpContext.Connection.RemoteIpAddress?.ToString());
            dtbCmsComment = ExpressOA.Models.CmsPosts.Comments(intPostId);
        }
    }
}
