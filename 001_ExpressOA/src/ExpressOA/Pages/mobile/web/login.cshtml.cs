/*
 * Signs a mobile web user in with a cookie, either from a one-time token on GET or from a posted
 * account and password on POST. Both paths end in SignInAsync, which checks the global and
 * per-user IP ranges, issues the cookie principal, and writes the login log, the session keys and
 * a privilege cookie before redirecting. The POST path checks the retry limits first, then the
 * optional image captcha, then the password hash.
 */
using System.Security.Claims;
using Belsalia.FlowCore;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.mobile.web
{
    /// <summary>
    /// 登录：账号与密码（按设置加图形验证码），或凭账户页二维码所带的一次性令牌
    /// </summary>
    public class loginModel : PageModel
    {
        private readonly LoginManager _loginManager;
        private readonly IStringLocalizer<loginModel> _stringLocalizer;

        public loginModel(LoginManager loginManager, IStringLocalizer<loginModel> stringLocalizer)
        {
            _loginManager = loginManager;
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty]
        public string strUserId { get; set; }

        [BindProperty]
        public string strPassword { get; set; }

        [BindProperty]
        public string strCaptcha { get; set; }

        /// <summary>
        /// Bound on GET as well; SignInAsync redirects to it only when Url.IsLocalUrl accepts it,
        /// and otherwise to /account.
        /// </summary>
        [BindProperty(Name = "ReturnUrl", SupportsGet = true)]
        public string strReturnUrl { get; set; }

        [BindProperty(Name = "token", SupportsGet = true)]
        public string strToken { get; set; }

        /// <summary>
        /// Both handlers set this first, so every re-rendered page, including error results, knows
        /// whether to show the captcha.
        /// </summary>
        public bool isImageCaptcha;
        public string strMessage;

        public async Task<IActionResult> OnGetAsync()
        {
            isImageCaptcha = _loginManager.ImageCaptcha;
            if (string.IsNullOrEmpty(strToken))
            {
                return Page();
            }
            string strTokenUserId = null;
            long runId = 0;
            // Validate fills the account from the token, and Done runs right after it whether or
            // not a user was found.
            MobileWebSignInToken.Validate(strToken, ref strTokenUserId, ref runId);
            MobileWebSignInToken.Done(strToken);
            DataTable dtbUser = string.IsNullOrEmpty(strTokenUserId) ? null : LoginManager.LoginByUserId(strTokenUserId);
            // An empty account, no matching row and a disabled account all end with the same
            // expired-QR message.
            if (dtbUser == null || dtbUser.Rows.Count == 0 || Convert.ToBoolean(dtbUser.Rows[0]["disabled"]))
            {
                strMessage = _stringLocalizer["二维码已失效"];
                return Page();
            }
            // The token path skips the retry limits and the captcha, but it still goes through the
            // IP checks in SignInAsync.
            return await SignInAsync(dtbUser.Rows[0], _loginManager.GetRealConnectIp(HttpContext));
        }

        public async Task<IActionResult> OnPostAsync()
        {
            isImageCaptcha = _loginManager.ImageCaptcha;
            string strIp = _loginManager.GetRealConnectIp(HttpContext);
            // Both the per-IP limit and the IP-plus-account limit must allow another try; if
            // either refuses, neither the captcha nor the password is checked.
            if (!_loginManager.LoginRetryCheckRetryByIp(strIp) || !_loginManager.LoginRetryCheckRetry(strIp, strUserId))
            {
                strMessage = _stringLocalizer["登录失败次数过多，请稍后再试"];
                return Page();
            }
            if (isImageCaptcha)
            {
                // The code is removed from the session before the comparison, so one captcha is
                // checked at most once. A missing code fails, and case is ignored, so "aB3x"
                // matches "AB3X".
                string strCaptchaCode = HttpContext.Session.GetString("CaptchaCode");
                HttpContext.Session.Remove("CaptchaCode");
                if (string.IsNullOrEmpty(strCaptchaCode) || !string.Equals(strCaptchaCode, strCaptcha, StringComparison.OrdinalIgnoreCase))
                {
                    strMessage = _stringLocalizer["验证码错误"];
                    return Page();
                }
            }
            DataTable dtbUser = LoginManager.LoginByUserId(strUserId ?? string.Empty);
            // Uses SM3 or SHA-512 according to the setting. A null password is hashed as an empty
            // string, and the hash must equal the stored password column exactly.
            string strPasswordHash = _loginManager.SM3PasswordEnable ? WebCryptoHash.Sm3Hash(strPassword ?? string.Empty) : WebCryptoHash.Sha512Hash(strPassword ?? string.Empty);
            if (dtbUser.Rows.Count == 0 || Convert.ToBoolean(dtbUser.Rows[0]["disabled"]) || strPasswordHash != Convert.ToString(dtbUser.Rows[0]["password"]))
            {
                // Only this branch adds to the retry counters; a wrong captcha above does not.
                _loginManager.LoginRetryAdd(strIp, strUserId);
                SysLogger.Log(strUserId, "2", null);
                strMessage = _stringLocalizer["用户名或密码错误"];
                return Page();
            }
            return await SignInAsync(dtbUser.Rows[0], strIp);
        }

        /// <summary>
        /// 检查IP范围后登录：Name 为用户数字编号，另带页面读取的声明、会话键与权限 Cookie
        /// </summary>
        private async Task<IActionResult> SignInAsync(DataRow drUser, string strIp)
        {
            // Both the system-wide allowed range and the user's bind_ip must accept the address.
            if (!LoginManager.CheckIPAddressRange(_loginManager.AllowIPAddressRange, strIp) || !LoginManager.CheckIPAddressRange(Convert.ToString(drUser["bind_ip"]), strIp))
            {
                strMessage = _stringLocalizer["不允许从此IP地址登录"];
                return Page();
            }
            string strId = Convert.ToString(drUser["id"]);
            // Name and the "UserID" claim carry the numeric id, and NameIdentifier carries the
            // login account.
            List<Claim> claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, strId),
                new Claim(ClaimTypes.NameIdentifier, Convert.ToString(drUser["user_id"])),
                new Claim(ClaimTypes.GivenName, Convert.ToString(drUser["user_name"])),
                new Claim(ClaimTypes.Role, Convert.ToString(drUser["role_id"])),
                new Claim("UserID", strId),
                new Claim("DeptCode", Convert.ToString(drUser["dept_id"]))
            };
            await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme,
                new ClaimsPrincipal(new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme)));
            SysLogger.Log(Convert.ToString(drUser["user_id"]), "1", null);
            HttpContext.Session.SetString("UserId", strId);
            HttpContext.Session.SetInt32("Uid", Convert.ToInt32(drUser["id"]));
            // 流程管理页读取的权限代码（逗号包围，如 ,402,404,406,）
            Response.Cookies.Append("UserPrivFlow", Convert.ToString(SqlHelper.ExecuteScalar(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT right_code FROM oa_system_right WHERE user_id = @user_id", new SqlParameter("@user_id", strId))));
            return LocalRedirect(Url.IsLocalUrl(strReturnUrl) ? strReturnUrl : "/account");
        }
    }
}
