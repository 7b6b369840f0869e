namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口中的用户（org_user）：Id 为 org_user.id，U_ID 为帐号；Dept 为在职用户的部门（离职为空）
    /// </summary>
    public class Base_User
    {
        public string Id { get; set; }

        public string U_ID { get; set; }

        public List<Base_Dept> Dept { get; set; } = new List<Base_Dept>();
    }

    /// <summary>
    /// 用户的部门：Id 为 org_department.dept_id
    /// </summary>
    public class Base_Dept
    {
        public string Id { get; set; }
    }
}
