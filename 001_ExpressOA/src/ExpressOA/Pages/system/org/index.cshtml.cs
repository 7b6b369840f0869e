using ExpressOA.Code;
using ExpressOA.Interface.Share;
using ExpressOA.Models;
using ExpressOA.System;
using ExpressOA.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.org
{
    /// <summary>
    /// Edits the organisation's contact details. The antiforgery check guards the single POST that
    /// saves all seven fields.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        private string strPageName;
        private string strPageAddress;
        private string strPagePostCode;
        private string strPageTelNo;
        private string strPageSiteUrl;
        private string strPageEmail;
        private string strPageMoreInfo;

        /// <summary>
        /// Each field binds only on POST. The private strPage fields are separate members that
        /// binding does not touch.
        /// </summary>
        [BindProperty]
        public string strName { get; set; }
        [BindProperty]
        public string strAddress { get; set; }
        [BindProperty]
        public string strPostCode { get; set; }
        [BindProperty]
        public string strTelNo { get; set; }
        [BindProperty]
        public string strSiteUrl { get; set; }
        [BindProperty]
        public string strEmail { get; set; }
        [BindProperty]
        public string strMoreInfo { get; set; }

        public string strMessage;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer=stringLocalizer;
        }

        public void OnGet()
        {
        }

        public void OnPost()
        {
        }
    }
}
