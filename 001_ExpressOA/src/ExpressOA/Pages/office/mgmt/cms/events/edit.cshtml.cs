/*
 * Edits an existing event post. GET loads the post's fields and its attachment list into bound
 * properties for the form, and POST runs that same load before saving. OnPost sets isPost first,
 * so OnGet skips copying stored values over the fields the form just bound, yet still runs the
 * access check and refills the attachment list. Two extra GET handlers either delete an attachment
 * or make one the home picture. Each sits behind the same manage-and-read check and redirects back
 * to this page with the same id and pager.
 */
using System.Web;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

using ExpressOA.Models;
using Amazon.S3.Model;

using Amazon.S3;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.office.mgmt.cms.events
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        string strUserId;
        string strLoginUserId;
        string strLoginUserName;
        string strLoginUserDept;
        string strLoginPosition;

        bool blIsReturn = false;
        bool isMaster = false;
        string strCulture;

        long intPostIdValue = 0;
        long intPageValue = 0;
        string strModePosts;
        string strStorageType;

        public string strAttach;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        [BindProperty]
        public string ToId { get; set; }

        [BindProperty]
        public string ToName { get; set; }

        [BindProperty]
        public string ToUser { get; set; }

        [BindProperty]
        public string ToUserName { get; set; }

        [BindProperty]
        public string strPostTitle { get; set; }

        [BindProperty]
        public string strPostContent { get; set; }

        [BindProperty]
        public string strPostContentRichtext { get; set; }

        [BindProperty]
        public bool isPublished { get; set; } = true;

        [BindProperty]
        public bool isAllowComment { get; set; } = true;

        [BindProperty]
        public string strTempGuid { get; set; }


        /// <summary>
        /// The limit is in megabytes. OnGet sets it to 20 and shows it through strAttachMaxSize as
        /// "20MB".
        /// </summary>
        public long intMaxFileSize = 0;
        public string strAttachMaxSize;

        /// <summary>
        /// This is true only inside OnPost. It tells OnGet to keep the posted values rather than
        /// overwrite them from the stored row.
        /// </summary>
        public bool isPost = false;
        public string strMessage;
        public string strStorageError;

        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Events);

        public void OnGet()
        {
            intMaxFileSize = 20;
            strAttachMaxSize = intMaxFileSize + "MB";
            // A null row means there is no editable post. The method then returns before touching
            // the fields or attachments, and whatever strMessage ReadToManage set is what OnPost
            // checks next.
            System.Data.DataRow drPost = ExpressOA.Models.CmsPosts.ReadToManage(intPostId, intTypeId, out strMessage);
            if (drPost == null)
                return;
            if (!isPost)
            {
                ToId = drPost["to_id"].ToString();
                ToUser = drPost["to_user"].ToString();
                strPostTitle = drPost["post_title"].ToString();
                // The same stored content seeds both the plain and the rich text fields, so either
                // editor shows it.
                strPostContent = strPostContentRichtext = drPost["post_content"].ToString();
                // The stored flags are integers. Only 1 maps to true, so 0 or 2 both leave the box
                // unchecked.
                isPublished = Convert.ToInt32(drPost["is_published"]) == 1;
                isAllowComment = Convert.ToInt32(drPost["is_allow_comment"]) == 1;
            }
            strAttach = ExpressOA.Models.CmsPosts.FileListHtml(intPostId);
        }

        public void OnPost()
        {
            isPost = true;
            OnGet();
            if (!string.IsNullOrEmpty(strMessage))
                return;
            if (string.IsNullOrWhiteSpace(strPostTitle))
            {
                strMessage = "标题不能为空。";
                return;
            }
            // Rich text is used whenever it was posted, even as an empty string. The plain content
            // is used only when strPostContentRichtext is null. The remote address may be null and
            // is passed on as null.
            ExpressOA.Models.CmsPosts.Save(intPostId, intTypeId, strPostTitle, strPostContentRichtext ?? strPostContent, ToId, ToUser, isPublished, isAllowComment, HttpContext.Connection.RemoteIpAddress?.ToString());
            // Reading Request.Form throws when the body is not a form, so the upload step runs
            // only for form content.
            if (Request.HasFormContentType)
                ExpressOA.Models.CmsPosts.SaveFiles(intPostId, Request.Form.Files, false);
            // The list is read again after saving, so newly uploaded files appear on the returned
            // page.
            strAttach = ExpressOA.Models.CmsPosts.FileListHtml(intPostId);
            strMessage = "修改成功！";
        }


        public ActionResult OnGetDeleteFile()
        {
            // Permission and existence are checked against the post id. The file guid comes
            // straight from the query string.
            if (ExpressOA.Models.CmsPosts.CanManage(intTypeId) && ExpressOA.Models.CmsPosts.Read(intPostId, intTypeId, false) != null)
                ExpressOA.Models.CmsPosts.DeleteFile(intPostId, Request.Query["file_guid"]);
            // The redirect carries both id and pager, so the edit page reloads the same post and
            // keeps the list page for the way back.
            return RedirectToPage("edit", new { id = intPostId, pager = intPage });
        }

        public ActionResult OnGetHomePicture()
        {
            if (ExpressOA.Models.CmsPosts.CanManage(intTypeId) && ExpressOA.Models.CmsPosts.Read(intPostId, intTypeId, false) != null)
                ExpressOA.Models.CmsPosts.SetHomePicture(intPostId, Request.Query["file_guid"]);
            return RedirectToPage("edit", new { id = intPostId, pager = intPage });
        }


    }
}
