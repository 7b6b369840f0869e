/*
 * Reads the signed-in user from the current HttpContext: the identity name as user number and the
 * GivenName claim as name. The site comes from the first org row. Each returns "" when the value
 * is absent.
 */
using System.Security.Claims;
using Brasator.FlowCore.Data;

namespace ExpressOA.Code
{
    /// <summary>
    /// 当前登录用户（会议管理页）：用户编号（org_user.id）、姓名与所属组织
    /// </summary>
    public static class Session
    {
        /// <summary>
        /// 用户编号（org_user.id）；未登录时为空
        /// </summary>
        public static string UserId
        {
            get
            {
                // Outside a request the context is null and this yields "".
                return Context.HttpContext?.User.Identity?.Name ?? "";
            }
        }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public static string UserName
        {
            get
            {
                return Context.HttpContext?.User.FindFirstValue(ClaimTypes.GivenName) ?? "";
            }
        }

        /// <summary>
        /// 组织编号（org_sys_org 只有一个组织）
        /// </summary>
        public static string SiteId
        {
            get
            {
                // Queries the whole table on every read; nothing is cached.
                DataTable dtb = SysOrgDao.SelectAll();
                return dtb.Rows.Count > 0 ? Convert.ToString(dtb.Rows[0]["org_id"]) : "";
            }
        }
    }
}
