/*
 * Reads site settings from the system parameter table and decides whether the signed-in user's
 * role is an undeletable administrator role.
 */
using System.Security.Claims;
using Brasator.FlowCore.Data;

namespace ExpressOA.Base
{
    /// <summary>
    /// 核心业务方法
    /// </summary>
    public static class CoreBusiness
    {
        /// <summary>
        /// 站点设置（系统参数表 org_sys_para），没有或为空时返回缺省值
        /// </summary>
        public static string GetSiteSetting(string strKey, string strDefaultValue)
        {
            string strValue = SysParaDao.GetPara(strKey);
            // An empty stored value returns the default, the same as a missing key.
            return string.IsNullOrEmpty(strValue) ? strDefaultValue : strValue;
        }

        /// <summary>
        /// 当前用户是否系统管理员（其角色为不可删除的管理员角色）
        /// </summary>
        public static bool IsUserAdmin()
        {
            // No request context, no role claim or a non-numeric role id each lead to false.
            string strRoleId = ExpressOA.Code.Context.HttpContext?.User.FindFirstValue(ClaimTypes.Role);
            DataTable dtbRole = int.TryParse(strRoleId, out int intRoleId) ? UserRoleDao.SelectByRoleId(intRoleId) : null;
            // The user counts as admin when the role's no_delete flag is true. Only the first row
            // is read.
            return dtbRole != null && dtbRole.Rows.Count > 0 && Convert.ToBoolean(dtbRole.Rows[0]["no_delete"]);
        }
    }
}
