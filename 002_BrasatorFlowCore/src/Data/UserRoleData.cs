namespace Brasator.FlowCore.Data
{
    /// <summary>
    /// 用户角色数据
    /// </summary>
    public class UserRoleData
    {
        /// <summary>
        /// 角色编号
        /// </summary>
        public int RoleId { get; set; }

        /// <summary>
        /// 角色排序号
        /// </summary>
        public string RoleNo { get; set; }

        /// <summary>
        /// 角色名称
        /// </summary>
        public string RoleName { get; set; }

        /// <summary>
        /// 角色可用的功能编号（逗号分隔）
        /// </summary>
        public string FuncIds { get; set; }
    }
}
