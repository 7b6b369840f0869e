/*
 * Reads values about the signed-in user from the current request's claims and session; both
 * overloads return "" when nobody is authenticated.
 */
using System.Security.Claims;

namespace ExpressOA.Common
{
    /// <summary>
    /// 登录签名：页面以键读取当前登录用户的信息
    /// </summary>
    public static class MyAuth
    {
        /// <summary>
        /// 取签名：admin 为登录帐号（未登录为空），email 为可使用邮件的登录帐号，UserId 为用户编号（org_user.id），
        /// 其他键取同名的声明或会话值
        /// </summary>
        public static string GetSignature(string key)
        {
            HttpContext context = MyHttpContext.Current;
            ClaimsPrincipal user = context?.User;
            if (user?.Identity?.IsAuthenticated != true)
                return "";
            switch (key)
            {
                case "admin":
                case "email":
                    // Falls back to the identity name when there is no NameIdentifier claim.
                    return user.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? user.Identity.Name ?? "";
                case "UserId":
                    return user.Identity.Name ?? "";
                default:
                    // A claim named after the key wins over a session value of the same name.
                    return user.FindFirst(key)?.Value ?? context.Session.GetString(key) ?? "";
            }
        }

        /// <summary>
        /// 模块操作的签名（如 meeting / view_record）：登录用户都可使用，为 “模块.操作.用户编号”；未登录为空
        /// </summary>
        public static string GetSignature(string module, string action)
        {
            string userId = GetSignature("UserId");
            // For example, module meeting, action view_record and user 42 give
            // "meeting.view_record.42".
            return userId == "" ? "" : module + "." + action + "." + userId;
        }
    }
}
