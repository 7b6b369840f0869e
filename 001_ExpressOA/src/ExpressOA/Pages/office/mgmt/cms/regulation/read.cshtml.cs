/*
 * Shows one regulation post with its attachments and comments, and lets the user add or delete
 * comments. OnGet checks read permission and loads the post. OnGetDeleteReply and OnPost call
 * OnGet first and treat a non-null strPostTitle as proof that both the check and the lookup passed
 * before they change comments. They then reload the comment list.
 */
using System.Data;
using ExpressOA.Base;
using ExpressOA.BusinessRules;
using ExpressOA.Code.Misc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.cms.regulation
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class readModel : PageModel
    {
        #region "實作" v3.0

        #region "初始設定 v3.0"

        private readonly IStringLocalizer<readModel> _stringLocalizer;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        #region "欄位檢查 v3.0"

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty]
        public string strContent { get; set; }

        #endregion

        public string strPostTitle, strDeptName, strUserName, strPostTime, strViewCount,
            strPostContent, strAttachment;

        public DataTable dtbCmsComment;

        public string strMessage;

        #endregion

        /// <summary>
        /// Fixed to the regulation section; the permission check and the lookup both use it.
        /// </summary>
        private int intTypeId = Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Regulation);

        public void OnGet()
        {
            if (!ValidationBLL.chkGroupReadAuth(intTypeId.ToString(), HttpContext.RequestServices.GetRequiredService<UserInfo>().intPolicy))
            {
                strMessage = "很抱歉！您尚未擁有此類看板的讀取權限！";
                return;
            }
            DataRow drPost = Models.CmsPosts.Read(intPostId, intTypeId, false);
            if (drPost == null)
            {
                strMessage = "很抱歉！該筆資料已不存在。";
                return;
            }
            strPostTitle = drPost["post_title"].ToString();
            strDeptName = drPost["dept_name"].ToString();
            strUserName = drPost["user_name"].ToString();
            // The cast requires create_time to be a DateTime; it is shown as yyyy-MM-dd HH:mm in
            // 24-hour time.
            strPostTime = ((DateTime)drPost["create_time"]).ToString("yyyy-MM-dd HH:mm");
            strViewCount = drPost["view_count"].ToString();
            strPostContent = drPost["post_content"].ToString();
            strAttachment = Models.CmsPosts.FileListHtml(intPostId);
            dtbCmsComment = Models.CmsPosts.Comments(intPostId);
        }

        public void OnGetDeleteReply()
        {
            OnGet();
            // A non-numeric comment_id does nothing, and the list is reloaded only when
            // DeleteComment reports more than zero rows.
            if (strPostTitle != null && long.TryParse(Request.Query["comment_id"], out long lngCommentId) && Models.CmsPosts.DeleteComment(intPostId, lngCommentId) > 0)
                dtbCmsComment = Models.CmsPosts.Comments(intPostId);
        }

        public void OnPost()
        {
            OnGet();
            // Blank or whitespace-only comments are ignored without a message.
            if (strPostTitle == null || string.IsNullOrWhiteSpace(strContent))
                return;
            Models.CmsPosts.AddComment(intPostId, strContent, WebUtility.GetIP());
            dtbCmsComment = Models.CmsPosts.Comments(intPostId);
        }
    }

    #endregion
}
