/*
 * Creates an event post. OnGet sets the displayed 20 MB attachment limit and keeps or creates the
 * temporary GUID. It also sets a refusal message when the user cannot manage the events section.
 * OnPost runs OnGet first and stops on that message, then requires a title. It saves the post and
 * stores the uploaded files under the returned post id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Web;


namespace ZalvaDex.Pages.office.mgmt.cms.events
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        public newModel(IStringLocalizer<newModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

        [BindProperty]
        public string ToId { get; set; }

        [BindProperty]
        public string ToUser { get; set; }

        [BindProperty]
        public string strPostTitle { get; set; }

        [BindProperty]
        public string strPostContent { get; set; }

        [BindProperty]
        public bool isPublished { get; set; } = true;

        [BindProperty]
        public bool isAllowComment { get; set; } = true;

        [BindProperty]
        public string strTempGuid { get; set; }

        private string strAttachment = "";

        private string strSessionKey = "";
        private string strIsPublished = "";

        private string strReplyCheck = "";

        private bool isUploadDone = false;

        private bool hasUploadFile = false;

        private string strUploadFileName = "";

        public long intMaxFileSize = 0;
        public string strAttachMaxSize = "";

        public bool isPost = false;
        public string strMessage = "";
        public string strStorageError = "";

        /// <summary>
        /// Recomputed on each read from the events post type.
        /// </summary>
        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Events);

        public void OnGet()
        {
            intMaxFileSize = 20;
            strAttachMaxSize = intMaxFileSize + "MB";
            // A GUID posted back with the form is kept; a new one is made only when none is bound.
            strTempGuid ??= Guid.NewGuid().ToString();
            if (!ExpressOA.Models.CmsPosts.CanManage(intTypeId))
                strMessage = "很抱歉！您没有管理此栏目的权限。";
        }

        public void OnPost()
        {
            isPost = true;
            OnGet();
            // At this point strMessage can only hold the permission refusal set by OnGet.
            if (!string.IsNullOrEmpty(strMessage))
                return;
            if (string.IsNullOrWhiteSpace(strPostTitle))
            {
                strMessage = "标题不能为空。";
                return;
            }
            // The returned id is what the uploaded files are attached to; a missing remote address
            // passes null as the IP.
            long lngPostId = ExpressOA.Models.CmsPosts.Save(0, intTypeId, strPostTitle, strPostContent, ToId, ToUser, isPublished, isAllowComment, HttpContext.Connection.RemoteIpAddress?.ToString());
            // Request.Form throws for a non-form content type, so files are read only from form
            // posts.
            if (Request.HasFormContentType)
                ExpressOA.Models.CmsPosts.SaveFiles(lngPostId, Request.Form.Files, false);
            strMessage = "新增成功！";
        }
    }
}
