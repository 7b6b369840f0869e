/*
 * Builds the current user from the claims principal of the HTTP request.
 */
using System.Security.Claims;

namespace Brasator.FlowCore.Service
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    public static class OnlyUserService
    {
        /// <summary>
        /// 当前用户：Uid 为 org_user.id 的文本，Privid 为角色
        /// </summary>
        public static OnlyUser _userattendancerelated
        {
            get
            {
                // A new OnlyUser is built on each access. Without a request or identity, Uid is
                // "". A role claim of "3" gives Privid 3, while a missing or non-numeric role
                // gives 0.
                ClaimsPrincipal user = new HttpContextAccessor().HttpContext?.User;
                return new OnlyUser
                {
                    Uid = user?.Identity?.Name ?? "",
                    Privid = int.TryParse(user?.FindFirst(ClaimTypes.Role)?.Value, out int roleId) ? roleId : 0
                };
            }
        }
    }

    public class OnlyUser
    {
        public string Uid { get; set; }
        public int Privid { get; set; }
    }
}
