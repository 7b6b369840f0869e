/*
 * Account page model for signed-in users. OnGet reads the current user's id from the
 * NameIdentifier claim, takes the display name from the first row UserDao returns, loads the
 * avatar as a base64 string and reads whether mobile web sign-in by QR code is turned on. A second
 * GET handler, which works only while that feature is on, creates a token for the same user and
 * returns a PNG QR code that links to the mobile login page.
 */
using System.Security.Claims;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using SkiaSharp;


namespace ExpressOA.Pages.account
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public string strUserName;
        public string strBase64PhotoAvatar = string.Empty;
        public bool isMobileWebQrCode;
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        public void OnGet()
        {
            string strUserId = User.FindFirstValue(ClaimTypes.NameIdentifier);
            DataTable dtbUser = UserDao.SelectByUserId(strUserId);
            // With no matching row, strUserName stays null.
            if (dtbUser.Rows.Count > 0)
            {
                strUserName = Convert.ToString(dtbUser.Rows[0]["user_name"]);
            }
            strBase64PhotoAvatar = UserDao.GetPhotoAvatar(strUserId) ?? string.Empty;
            isMobileWebQrCode = MobileWebSignInToken.Enable();
        }


        public ActionResult OnGetMobileWebQrCodeAsync()
        {
            // The feature flag is checked again here, so the QR code cannot be fetched by calling
            // the handler directly while the feature is off.
            if (!MobileWebSignInToken.Enable())
            {
                return NotFound();
            }
            // 手机扫码打开登录页，凭一次性令牌以当前用户登录
            string strToken = null;
            // The token comes back through the ref argument.
            MobileWebSignInToken.Create(User.FindFirstValue(ClaimTypes.NameIdentifier), 0, ref strToken);
            string strUrl = UriHelper.BuildAbsolute(Request.Scheme, Request.Host, Request.PathBase, "/mobile/web/login", QueryString.Create("token", strToken));
            using SKImage image = ImageHelper.MakeMobileWebQrCode(strUrl);
            using SKData data = image.Encode(SKEncodedImageFormat.Png, 100);
            // The bytes are copied out before the using declarations dispose the image and its
            // encoded data.
            return File(data.ToArray(), "image/png");
        }
    }
}
