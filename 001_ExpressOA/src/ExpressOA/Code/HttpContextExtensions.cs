/*
 * Reads the signed-in user's role claim and looks up that role's rows, then returns true only when
 * a row exists and the first row's no_delete value converts to true.
 */
using System.Security.Claims;
using Brasator.FlowCore.Data;

namespace ExpressOA.Code
{
    /// <summary>
    /// 当前请求的登录用户相关扩展
    /// </summary>
    public static class HttpContextExtensions
    {
        /// <summary>
        /// 登录用户可否删除人员：其角色为不可删除的系统管理员角色
        /// </summary>
        public static bool IsCanDelete(this HttpContext httpContext)
        {
            DataTable dtbRole = UserRoleDao.SelectByRoleId(httpContext.User.FindFirstValue(ClaimTypes.Role).ToInt32());
            return dtbRole.Rows.Count > 0 && Convert.ToBoolean(dtbRole.Rows[0]["no_delete"]);
        }
    }
}
