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
    /// <summary>
    /// Authenticated only; comment posts need the antiforgery token, while GET handlers such as
    /// DeleteReply are not checked for it.
    /// </summary>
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

        /// <summary>
        /// Bound from the "id" route or query value on GET as well as POST; a missing or
        /// non-numeric id binds 0.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        [BindProperty]
        public string strContent { get; set; }


        public void OnGet()
        {

        }

        /// <summary>
        /// Builds the preview for one attachment; callers must handle a null result.
        /// </summary>
        public string DisplayWithImagePreview(string userId, string attachmentId, string currentCulture)
        {
            return null;
        }


        /// <summary>
        /// Reached as a GET handler (handler=DeleteReply), so it carries no antiforgery check.
        /// </summary>
        public void OnGetDeleteReply()
        {


        }

        public void OnPost()
        {


        }
    }
}
