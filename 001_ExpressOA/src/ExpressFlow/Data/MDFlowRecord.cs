namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单所属的流程
    /// </summary>
    public partial class MDFlowRecord
    {
        /// <summary>
        /// 流程编号（org_flow_type.flow_id）
        /// </summary>
        public long flow_id { get; set; }
    }
}
