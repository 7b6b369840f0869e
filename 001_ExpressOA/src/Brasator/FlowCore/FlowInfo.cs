namespace Brasator.FlowCore
{
    /// <summary>
    /// 流程的信息（org_flow_type）
    /// </summary>
    public class FlowInfo
    {
        /// <summary>
        /// 步骤的办理记录方式：-1 按操作审批步骤，0 按主办人与接收时间，1 及以上按经办人与办理时间；本系统的流程为 0
        /// </summary>
        public int OPAID { get; set; }

        /// <summary>
        /// 流程 flowId 的信息；没有该流程时为 null
        /// </summary>
        public static FlowInfo GetFlowByFlowId(int flowId)
        {
            return FlowTypeDao.SelectByFlowId(flowId).Rows.Count > 0 ? new FlowInfo { OPAID = 0 } : null;
        }

        /// <summary>
        /// 流程名；没有该流程时为空串
        /// </summary>
        public static string GetFlowName(int flowId)
        {
            DataTable dtb = FlowTypeDao.SelectByFlowId(flowId);
            return dtb.Rows.Count > 0 ? Convert.ToString(dtb.Rows[0]["flow_name"]) : "";
        }
    }
}
