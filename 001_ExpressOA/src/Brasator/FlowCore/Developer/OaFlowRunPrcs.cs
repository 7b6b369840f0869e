namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口中的工作步骤行（org_flow_run_prcs）：OpFlag 为 op_flag（1 为当前步骤），PrcsFlag 为办理状态（4 为已结束），PrcsId 为步骤号
    /// </summary>
    public class OaFlowRunPrcs
    {
        public long Id { get; set; }

        public long RunId { get; set; }

        public int? OpFlag { get; set; }

        public int PrcsFlag { get; set; }

        public int PrcsId { get; set; }
    }
}
