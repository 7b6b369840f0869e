/*
 * Reads the current user from the request's claims on every property access, with nothing cached
 * between calls.
 */
using System.Security.Claims;

namespace ZalvaDex.OA
{
    public static partial class Skin1
    {
        /// <summary>
        /// 当前登录用户：编号（org_user.id）、姓名、部门与系统权限
        /// </summary>
        public static class MySkin
        {
            /// <summary>
            /// Null outside a request, so the id, name and department fall back to 0 or an empty
            /// string.
            /// </summary>
            private static ClaimsPrincipal User => new HttpContextAccessor().HttpContext?.User;

            /// <summary>
            /// 当前用户编号
            /// </summary>
            public static long PostUserId => long.TryParse(User?.Identity?.Name, out long userId) ? userId : 0;

            /// <summary>
            /// 当前用户姓名（登录时记入的 ClaimTypes.GivenName）
            /// </summary>
            public static string PostUser => User?.FindFirstValue(ClaimTypes.GivenName) ?? "";

            /// <summary>
            /// 当前用户部门编号（"DeptCode"）
            /// </summary>
            public static int PostDeptId => int.TryParse(User?.FindFirstValue("DeptCode"), out int deptId) ? deptId : 0;

            /// <summary>
            /// 系统权限："00000000" 为系统管理员，否则为角色编号
            /// </summary>
            public static string SystemPriv => Fun.IsSystemAdmin() ? "00000000" : Fun.RoleId.ToString();
        }
    }
}
