namespace ExpressOA.Base
{
    /// <summary>
    /// 旧版的实体上下文（用户 User、账号 UserAccount），即流程的 EF 上下文
    /// </summary>
    public class DatabaseOAEntities : Brasator.FlowCore.Service.FlowContext
    {
        public DatabaseOAEntities()
        {
        }
    }
}
