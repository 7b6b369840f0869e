/*
 * Gives the signed-in user's identity name from the current request, or null when there is no
 * request or identity.
 */
namespace ExpressOA.Base
{
    /// <summary>
    /// 当前登录用户的基本信息
    /// </summary>
    public static class Basis
    {
        /// <summary>
        /// 当前登录用户的编号（org_user.id，文本）；未登录时为 null
        /// </summary>
        public static string? CookieUserId
        {
            get
            {
                return ExpressOA.Code.Context.HttpContext?.User.Identity?.Name;
            }
        }
    }
}
