namespace ExpressOA.Code
{
    /// <summary>
    /// 流程类型（新建页面使用的名称，即 ExpressOA.Model.FlowType）
    /// </summary>
    public class FlowType : ExpressOA.Model.FlowType
    {
    }
}
