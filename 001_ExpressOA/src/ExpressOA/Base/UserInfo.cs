/*
 * Reads the signed-in user from the claims of the current HTTP request: the numeric id from the
 * identity name, and the login account, given name, department and role from claims. The context
 * is captured once in the constructor, either through dependency injection or through Current,
 * which builds a fresh instance on each access. Every getter falls back to an empty string or 0
 * when there is no request or no such claim. Admin status is not a claim; IsAdmin and
 * IsAdminPolicy look it up in the role table on every call.
 */
using System.Security.Claims;
using Brasator.FlowCore.Data;

namespace ExpressOA.Base
{
    /// <summary>
    /// 当前登录用户（依赖注入服务，每个请求一份）：编号、姓名、部门、角色（权限策略）与是否系统管理员
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// Null when no request is active; every getter uses ?. and falls back to "" or 0 instead
        /// of throwing.
        /// </summary>
        private readonly HttpContext httpContext;

        public UserInfo(IHttpContextAccessor httpContextAccessor)
        {
            // Captured once, so an instance reflects only the request it was created in.
            httpContext = httpContextAccessor.HttpContext;
        }

        /// <summary>
        /// 当前请求的登录用户（不经依赖注入时使用）
        /// </summary>
        public static UserInfo Current
        {
            // A new instance is built on every read, and HttpContextAccessor resolves whatever
            // request is current on this call path.
            get { return new UserInfo(new HttpContextAccessor()); }
        }

        /// <summary>
        /// 用户数字编号（org_user.id）
        /// </summary>
        public string strUserID
        {
            // This is the numeric org_user id as text, taken from Identity.Name, not the login
            // account.
            get { return httpContext?.User.Identity?.Name ?? ""; }
        }

        /// <summary>
        /// 登录帐号
        /// </summary>
        public string strLoginId
        {
            // The login account comes from the NameIdentifier claim, separate from the numeric id
            // above.
            get { return httpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier) ?? ""; }
        }

        /// <summary>
        /// 姓名
        /// </summary>
        public string strUserName
        {
            get { return httpContext?.User.FindFirstValue(ClaimTypes.GivenName) ?? ""; }
        }

        /// <summary>
        /// 部门编号
        /// </summary>
        public string strDeptId
        {
            get { return httpContext?.User.FindFirstValue("DeptCode") ?? ""; }
        }

        /// <summary>
        /// 权限策略：用户的角色编号
        /// </summary>
        public int intPolicy
        {
            // A missing or non-numeric role claim gives 0, so "abc" or no claim both yield policy
            // 0.
            get { return int.TryParse(httpContext?.User.FindFirstValue(ClaimTypes.Role), out int roleId) ? roleId : 0; }
        }

        /// <summary>
        /// 是否系统管理员（角色为不可删除的系统管理员角色）
        /// </summary>
        public bool IsAdmin
        {
            // Runs a database query on each read, so cache the value if it is needed many times.
            get { return IsAdminPolicy(intPolicy); }
        }

        /// <summary>
        /// 角色是否系统管理员角色
        /// </summary>
        public static bool IsAdminPolicy(int roleId)
        {
            // One lookup per call, with no caching.
            DataTable dtbRole = UserRoleDao.SelectByRoleId(roleId);
            // No role row gives false; otherwise the no_delete flag of the first row decides.
            return dtbRole.Rows.Count > 0 && Convert.ToBoolean(dtbRole.Rows[0]["no_delete"]);
        }
    }
}
