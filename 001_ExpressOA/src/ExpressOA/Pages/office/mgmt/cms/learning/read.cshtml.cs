using System.Data;
using System.Transactions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Code;

namespace ExpressOA.Pages.office.mgmt.cms.learning
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;

        /// <summary>
        /// Bound from the "id" route or query value on GET as well as POST; a missing or
        /// non-numeric id binds as 0.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPostId { get; set; }

        /// <summary>
        /// Plain BindProperty binds only on POST, so this field is empty during OnGet and
        /// OnGetDeleteReply.
        /// </summary>
        [BindProperty]
        public string strContent { get; set; }

        public string strPostTitle;
        public string strDeptName;
        public string strUserName;
        public string strPostTime;
        public string strViewCount;
        public string strPostContent;
        public string strAttachment;
        public DataTable dtbCmsComment;
        public string strMessage;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }


        public void OnGet()
        {
        }
        /// <summary>
        /// Named handler reached with handler=DeleteReply in the query; being a GET, it carries no
        /// anti-forgery check.
        /// </summary>
        public void OnGetDeleteReply()
        {
        }

        public void OnPost()
        {
        }

    }

}
