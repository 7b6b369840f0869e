/*
 * Edits an existing gallery post and its attached files. OnGet loads the post through
 * ReadToManage, which also reports a message through strMessage. OnPost sets isPost and then
 * reuses OnGet, so the same check runs first; because isPost is then true, the posted form values
 * are kept and not overwritten from the stored row. After a save, new uploads are stored and the
 * attachment list is rebuilt. The two extra GET handlers either delete an attachment or mark it as
 * the home picture, then redirect back here with the same id and pager.
 */
using System.Transactions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Code;

namespace ExpressOA.Pages.office.mgmt.cms.gallery
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;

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
        /// HTML for the current attachment list, rebuilt after every load and every save.
        /// </summary>
        public string strAttach;

        public long intMaxFileSize;
        public string strAttachMaxSize;
        /// <summary>
        /// Set by OnPost before it calls OnGet, so OnGet leaves the bound form fields as posted.
        /// </summary>
        public bool isPost;
        public string strMessage;
        public string strStorageError;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }


        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Gallery);

        public void OnGet()
        {
            // The limit is turned into display text such as "20MB" and is not checked against
            // uploads in this class.
            intMaxFileSize = 20;
            strAttachMaxSize = intMaxFileSize + "MB";
            System.Data.DataRow drPost = ExpressOA.Models.CmsPosts.ReadToManage(intPostId, intTypeId, out strMessage);
            // A null row stops the load, and strMessage holds whatever ReadToManage reported;
            // OnPost then sees that message and saves nothing.
            if (drPost == null)
                return;
            if (!isPost)
            {
                ToId = drPost["to_id"].ToString();
                ToUser = drPost["to_user"].ToString();
                strPostTitle = drPost["post_title"].ToString();
                // Both content fields start from the same stored text, so whichever one the editor
                // posts back still holds the original.
                strPostContent = strPostContentRichtext = drPost["post_content"].ToString();
                isPublished = Convert.ToInt32(drPost["is_published"]) == 1;
                isAllowComment = Convert.ToInt32(drPost["is_allow_comment"]) == 1;
            }
            strAttach = ExpressOA.Models.CmsPosts.FileListHtml(intPostId);
        }
        public void OnPost()
        {
            isPost = true;
            OnGet();
            // Any message at this point came from the read in OnGet, so the save is skipped.
            if (!string.IsNullOrEmpty(strMessage))
                return;
            if (string.IsNullOrWhiteSpace(strPostTitle))
            {
                strMessage = "标题不能为空。";
                return;
            }
            // The rich-text field is used when it was posted; a null value falls back to the plain
            // content field.
            ExpressOA.Models.CmsPosts.Save(intPostId, intTypeId, strPostTitle, strPostContentRichtext ?? strPostContent, ToId, ToUser, isPublished, isAllowComment, HttpContext.Connection.RemoteIpAddress?.ToString());
            // Files are read only for form posts, because Request.Form throws on other content
            // types.
            if (Request.HasFormContentType)
                ExpressOA.Models.CmsPosts.SaveFiles(intPostId, Request.Form.Files, true);
            strAttach = ExpressOA.Models.CmsPosts.FileListHtml(intPostId);
            strMessage = "修改成功！";
        }
        public ActionResult OnGetDeleteFile()
        {
            // The post must belong to the gallery section and the user must manage it before the
            // attachment named by file_guid is removed.
            if (ExpressOA.Models.CmsPosts.CanManage(intTypeId) && ExpressOA.Models.CmsPosts.Read(intPostId, intTypeId, false) != null)
                ExpressOA.Models.CmsPosts.DeleteFile(intPostId, Request.Query["file_guid"]);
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
