/*
 * Decides the current user's rights from the numeric Role claim of the request. A role row flagged
 * no_delete grants every right; otherwise the role's comma-separated func_ids must contain a
 * function whose func_code matches. Each check queries the database again.
 */
using System.Security.Claims;
using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;

namespace ZalvaDex.OA
{
    /// <summary>
    /// 当前登录用户的权限：其角色为系统管理员角色（不可删除的角色），或角色的功能中有给定的功能代码
    /// </summary>
    public static class Fun
    {
        /// <summary>
        /// 当前用户的角色编号（ClaimTypes.Role）
        /// </summary>
        internal static int RoleId
        {
            get
            {
                // A missing context, a missing claim or a non-numeric claim all give role 0.
                return int.TryParse(new HttpContextAccessor().HttpContext?.User.FindFirstValue(ClaimTypes.Role), out int roleId) ? roleId : 0;
            }
        }

        /// <summary>
        /// 当前用户是否为系统管理员角色
        /// </summary>
        internal static bool IsSystemAdmin()
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT count(*) FROM org_role WHERE role_id = @role_id AND no_delete", new SqlParameter("@role_id", RoleId))) > 0;
        }

        /// <summary>
        /// 当前用户有无功能代码 code 的权限
        /// </summary>
        public static bool isUserPriv(string code)
        {
            // Wrapping both func_ids and the id in commas matches whole entries only: with
            // func_ids "3,12", id 2 is tested as ",3,12," LIKE "%,2,%" and does not match.
            return IsSystemAdmin() || Convert.ToInt32(SqlHelper.ExecuteScalar(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT count(*) FROM org_role r JOIN org_function f ON ',' || coalesce(r.func_ids, '') || ',' LIKE '%,' || f.func_id || ',%'" +
                " WHERE r.role_id = @role_id AND f.func_code = @func_code", new SqlParameter("@role_id", RoleId), new SqlParameter("@func_code", code))) > 0;
        }

        /// <summary>
        /// 当前用户能否管理模块 module：有模块的功能代码，或模块下该权限的代码（module_priv）
        /// </summary>
        public static bool isUserPrivMgmt(string module, string priv)
        {
            // For module office_cms and priv add, this checks office_cms first, then
            // office_cms_add.
            return isUserPriv(module) || isUserPriv(module + "_" + priv);
        }
    }
}
