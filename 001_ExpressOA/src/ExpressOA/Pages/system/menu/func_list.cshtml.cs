using ExpressOA.Code;
using ExpressOA.System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.system.menu
{
    /// <summary>
    /// The menu_id is kept as a string, so it is bound as given, without numeric conversion.
    /// </summary>
    [Authorize]
    public class func_listModel : PageModel
    {
        private readonly CommonLocalizationService _localization;
        private string strPrivIds;
        /// <summary>
        /// SupportsGet is needed because this page only handles GET; without it menu_id would never
        /// bind.
        /// </summary>
        [BindProperty(Name = "menu_id", SupportsGet = true)]
        public string strMenuId { get; set; }
        public string strMenuName;
        public string strFuncList;
        
        public func_listModel(CommonLocalizationService localization)
        {
            _localization = localization;
        }
        public void OnGet()
        {
        }
    }
}
