using ExpressOA.Code;
using ExpressOA.Interface.Share;
using ExpressOA.System;
using ExpressOA.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.role
{
    /// <summary>
    /// Every post to this page must carry a valid antiforgery token, or ASP.NET Core rejects it
    /// before OnPost runs.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class editModel : PageModel
    {
        private readonly IStringLocalizer<editModel> _stringLocalizer;
        private CommonLocalizationService _localization;
        private int intProgramId;
        private string strPageRoleNo;
        private string strPageRoleName;
        private string strPageRoleIdString;

        /// <summary>
        /// SupportsGet lets the role_id in the edit link pick the role on the first GET and stay
        /// bound when the form posts back.
        /// </summary>
        [BindProperty(Name = "role_id", SupportsGet = true)]
        public int intRoleId { get; set; }
        public bool isAdministrator;
        public string strMenu;
        /// <summary>
        /// These three bind only on POST, so on GET they hold nothing until the page sets them.
        /// </summary>
        [BindProperty]
        public string strRoleNo { get; set; }
        [BindProperty]
        public string strRoleName { get; set; }
        [BindProperty]
        public string strRoleIdString { get; set; }

        public string strMessage;

        public editModel(IStringLocalizer<editModel> stringLocalizer, CommonLocalizationService localization)
        {
            _stringLocalizer=stringLocalizer;
            _localization = localization;
        }

        public void OnGet()
        {
        }
        
        public void OnPost()
        {
        }
    }
}
