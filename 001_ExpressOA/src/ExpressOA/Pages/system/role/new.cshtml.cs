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
    /// Antiforgery validation applies to the create form's POST. Without a role_id binding, every
    /// post here describes a new role.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;
        private CommonLocalizationService _localization;
        private string strPageRoleNo;
        private string strPageRoleName;
        private string strPageRoleIdString;

        public string strMenu;
        
        /// <summary>
        /// Filled from the posted form only; a field that is not posted stays null.
        /// </summary>
        [BindProperty]
        public string strRoleNo { get; set; }
        [BindProperty]
        public string strRoleName { get; set; }
        [BindProperty]
        public string strRoleIdString { get; set; }

        public string strMessage;

        public newModel(IStringLocalizer<newModel> stringLocalizer, CommonLocalizationService localization)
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
