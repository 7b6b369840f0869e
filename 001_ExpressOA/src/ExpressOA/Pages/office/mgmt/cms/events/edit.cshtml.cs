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
    /// <summary>
    /// Authenticated only; the form post is antiforgery-checked, but the GET handlers DeleteFile
    /// and HomePicture are not.
    /// </summary>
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

        /// <summary>
        /// Carries the list page through an edit so the user can return to the same page; a missing
        /// value binds 0.
        /// </summary>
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

        /// <summary>
        /// The rich-text body binds separately from strPostContent, so the two values can differ.
        /// </summary>
        [BindProperty]
        public string strPostContentRichtext { get; set; }

        /// <summary>
        /// Default true affects only the first render; an unticked checkbox on post binds false.
        /// </summary>
        [BindProperty]
        public bool isPublished { get; set; } = true;

        [BindProperty]
        public bool isAllowComment { get; set; } = true;

        [BindProperty]
        public string strTempGuid { get; set; }


        public long intMaxFileSize = 0;
        public string strAttachMaxSize;

        public bool isPost = false;
        public string strMessage;
        public string strStorageError;

        public void OnGet()
        {

        }

        public void OnPost()
        {


        }


        /// <summary>
        /// Invoked as a GET handler (handler=DeleteFile), which changes data without antiforgery
        /// validation.
        /// </summary>
        public ActionResult OnGetDeleteFile()
        {


            return null;
        }

        /// <summary>
        /// Also a GET handler (handler=HomePicture); it returns an ActionResult, so callers may
        /// receive a redirect or content.
        /// </summary>
        public ActionResult OnGetHomePicture()
        {

            return null;
        }


    }
}
