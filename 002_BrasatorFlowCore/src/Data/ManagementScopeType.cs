namespace Brasator.FlowCore.Data
{
    /// <summary>
    /// 管理范围枚举
    /// </summary>
    public enum ManagementScopeType
    {
        /// <summary>
        /// 没有管理范围
        /// </summary>
        None,

        /// <summary>
        /// 全部部门
        /// </summary>
        AllDepartments,

        /// <summary>
        /// 当前部门
        /// </summary>
        CurrentDepartment,

        /// <summary>
        /// 当前部门和全部下属部门
        /// </summary>
        CurrentAndAllSubDepartments,

        /// <summary>
        /// 手动设置
        /// </summary>
        ManualSetting,

        /// <summary>
        /// 指定用户或部门
        /// </summary>
        UserOrDept
    }
}
