using System;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.flow.create
{
    /// <summary>
    /// Only signed-in users reach this page.
    /// </summary>
    [Authorize]
    public class indexModel : PageModel
    {
        /// <summary>
        /// Keyed to this namespace's indexModel, so its text is separate from the entrust page's.
        /// </summary>
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        /// <summary>
        /// Until assigned this holds DateTime.MinValue, and isFlowList holds false.
        /// </summary>
        public DateTime runStartTime;
        public string strLeftText;
        public string strRightText;
        public bool isFlowList;
        public string strMessage;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
        }
    }
}
