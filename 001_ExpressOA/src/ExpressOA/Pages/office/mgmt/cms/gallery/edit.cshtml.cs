using System.Transactions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Code;

namespace ExpressOA.Pages.office.mgmt.cms.gallery
{
    /// <summary>
    /// Sign-in is required; POSTs need an anti-forgery token, but the named GET handlers below do
    /// not.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;

        /// <summary>
        /// "id" and "pager" bind on GET too, so the edit page keeps both the post and the list page
        /// it came from.
        /// </summary>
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
        /// <summary>
        /// Both flags start as true, so a form that omits them leaves the post published and open
        /// to comments.
        /// </summary>
        [BindProperty]
        public bool isPublished { get; set; } = true;
        [BindProperty]
        public bool isAllowComment { get; set; } = true;
        [BindProperty]
        public string strTempGuid { get; set; }
        /// <summary>
        /// Not bound, so it is not kept across a POST unless the handler fills it again.
        /// </summary>
        public string strAttach;

        public long intMaxFileSize;
        public string strAttachMaxSize;
        public bool isPost;
        public string strMessage;
        public string strStorageError;

        public editModel(IStringLocalizer<editModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }


        public void OnGet()
        {
        }
        public void OnPost()
        {
        }
        /// <summary>
        /// Runs for handler=DeleteFile on a GET request, which is not covered by the anti-forgery
        /// check.
        /// </summary>
        public ActionResult OnGetDeleteFile()
        {
            ActionResult actionResult = null;

            return actionResult;
        }
        /// <summary>
        /// Runs for handler=HomePicture on a GET request, which is not covered by the anti-forgery
        /// check.
        /// </summary>
        public ActionResult OnGetHomePicture()
        {
            ActionResult actionResult = null;

            return actionResult;
        }
    }

}
