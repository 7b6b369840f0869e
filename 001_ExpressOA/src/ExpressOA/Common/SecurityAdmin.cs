using FlowCore;

namespace ExpressOA.Common
{
    /// <summary>
    /// 授权：系统管理员角色与代表全体人员的经办人编号
    /// </summary>
    public static class SecurityAdmin
    {
        /// <summary>
        /// 有授权的角色（User.IsInRole 比较的角色编号）：系统管理员角色（org_role.no_delete）
        /// </summary>
        public static string PrivAuth => Convert.ToString(Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
            "SELECT min(role_id) FROM org_role WHERE no_delete")) ?? "";

        /// <summary>
        /// 工作步骤中代表全体人员的经办人编号
        /// </summary>
        public const string SysEmp = "ALL_DEPT";
    }
}
