using ExpressOA.Base;
using ExpressOA.Core;
using ExpressOA.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;


namespace ExpressOA.Pages.account
{
    /// <summary>
    /// Only signed-in users reach any handler here, including the QR code handler.
    /// </summary>
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public string strUserName;
        /// <summary>
        /// Starts empty rather than null when no avatar is set.
        /// </summary>
        public string strBase64PhotoAvatar = string.Empty;
        public bool isMobileWebQrCode;
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
        }
        public void OnGet()
        {
        }


        /// <summary>
        /// Razor Pages drops the Async suffix, so a GET with handler=MobileWebQrCode calls this
        /// method.
        /// </summary>
        public ActionResult OnGetMobileWebQrCodeAsync()
        {
            return null;
        }
    }
}
