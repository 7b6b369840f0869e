/*
 * Creates a gallery post. OnGet sets the 20 MB attachment limit shown on the form, makes sure a
 * temporary guid exists, and records a permission message when the user cannot manage the gallery
 * section. OnPost runs OnGet first, so the same checks apply. It stops on a permission message or
 * a blank title; otherwise it saves the post and attaches the uploaded files to the id that Save
 * returns.
 */
using System.Web;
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
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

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

        string strUserId;
        string strLoginUserId;
        string strLoginUserName;
        string strLoginPosition;
        bool blIsReturn = false;
        bool isMaster = false;
        string strCulture;

        public long intMaxFileSize = 0;
        public string strAttachMaxSize;

        public bool isPost = false;
        public string strMessage;
        public string strStorageError;

        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Gallery);

        public void OnGet()
        {
            intMaxFileSize = 20;
            strAttachMaxSize = intMaxFileSize + "MB";
            // On GET the bound property is null, so a fresh guid is made. On POST the posted value
            // is kept, so the form's guid survives the round trip.
            strTempGuid ??= Guid.NewGuid().ToString();
            if (!ExpressOA.Models.CmsPosts.CanManage(intTypeId))
                strMessage = "很抱歉！您没有管理此栏目的权限。";
        }

        public void OnPost()
        {
            isPost = true;
            OnGet();
            // Any message present at this point is the permission message, because OnGet sets no
            // other.
            if (!string.IsNullOrEmpty(strMessage))
                return;
            if (string.IsNullOrWhiteSpace(strPostTitle))
            {
                strMessage = "标题不能为空。";
                return;
            }
            // Id 0 is passed where the edit page passes an existing id. The returned id is the one
            // the uploaded files are linked to.
            long lngPostId = ExpressOA.Models.CmsPosts.Save(0, intTypeId, strPostTitle, strPostContent, ToId, ToUser, isPublished, isAllowComment, HttpContext.Connection.RemoteIpAddress?.ToString());
            if (Request.HasFormContentType)
                ExpressOA.Models.CmsPosts.SaveFiles(lngPostId, Request.Form.Files, true);
            strMessage = "新增成功！";
        }
    }
}
