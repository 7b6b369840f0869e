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
    }
}
