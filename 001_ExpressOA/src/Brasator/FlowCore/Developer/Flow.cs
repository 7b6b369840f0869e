namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口中的流程（org_flow_type）：flow_type 为任务类型，1 为自由步骤流程（本程序 flow_type 2），0 为固定步骤流程
    /// </summary>
    public class Flow
    {
        public long id { get; set; }

        public int? flow_type { get; set; }

        /// <summary>
        /// 计费类型（本程序没有计费流程：0）
        /// </summary>
        public int IsChargeType()
        {
            return 0;
        }
    }
}
