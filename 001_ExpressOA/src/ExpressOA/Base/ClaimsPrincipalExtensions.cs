using System.Security.Claims;

namespace ExpressOA.Base
{
    /// <summary>
    /// 登录用户（ClaimsPrincipal）的扩展
    /// </summary>
    public static class ClaimsPrincipalExtensions
    {
        /// <summary>
        /// 对登录用户的称呼：登录时记入的姓名（ClaimTypes.GivenName）
        /// </summary>
        public static string GetTitle(this ClaimsPrincipal user)
        {
            return user.FindFirstValue(ClaimTypes.GivenName) ?? "";
        }
    }
}
