/*
 * Creates a learning post with optional attachments. OnGet prepares the upload limit text, gives
 * strTempGuid a fresh value unless the form already posted one, and records a message when the
 * user can't manage the learning section. OnPost calls OnGet first, so that check runs before
 * saving. A title that is empty or whitespace stops the save; otherwise the post is saved and any
 * uploaded files are attached to the id that Save returns.
 */
using System.Web;
using System.Transactions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Code;
using ExpressOA.Base;

namespace ExpressOA.Pages.office.mgmt.cms.learning
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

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

        public long intMaxFileSize;
        public string strAttachMaxSize;
        public bool isPost;
        public string strMessage;
        public string strStorageError;

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }


        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Learning);

        public void OnGet()
        {
            intMaxFileSize = 20;
            strAttachMaxSize = intMaxFileSize + "MB";
            // On a POST the bound value is kept, so the same temporary guid survives a round trip
            // that ends in a validation message.
            strTempGuid ??= Guid.NewGuid().ToString();
            if (!ExpressOA.Models.CmsPosts.CanManage(intTypeId))
                strMessage = "很抱歉！您没有管理此栏目的权限。";
        }
        public void OnPost()
        {
            isPost = true;
            OnGet();
            // Any message here is the permission message set by OnGet.
            if (!string.IsNullOrEmpty(strMessage))
                return;
            if (string.IsNullOrWhiteSpace(strPostTitle))
            {
                strMessage = "标题不能为空。";
                return;
            }
            // An id of 0 is passed here, while the edit page passes the existing id; the id that
            // is returned is where the files go.
            long lngPostId = ExpressOA.Models.CmsPosts.Save(0, intTypeId, strPostTitle, strPostContent, ToId, ToUser, isPublished, isAllowComment, HttpContext.Connection.RemoteIpAddress?.ToString());
            if (Request.HasFormContentType)
                ExpressOA.Models.CmsPosts.SaveFiles(lngPostId, Request.Form.Files, false);
            strMessage = "新增成功！";
        }

    }

}
