/*
 * Reads the display name claim, and loads the current user's row through User.GetCurrent using the
 * identity name parsed as a numeric id.
 */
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

        /// <summary>
        /// 登录用户的信息行（列 fid 编号, fname 姓名, fdeptid 部门编号；见 User.GetCurrent）
        /// </summary>
        public static DataRow GetCurrentUser(this ClaimsPrincipal user)
        {
            // A missing or non-numeric identity name becomes id 0.
            long lngUserId = long.TryParse(user.Identity?.Name, out long lngId) ? lngId : 0;
            DataTable dtbUser = new User(lngUserId).GetCurrent(lngUserId);
            // Returns null when no row matches.
            return dtbUser.Rows.Count > 0 ? dtbUser.Rows[0] : null;
        }
    }
}
