/*
 * Carries a run id into GetFlowRunProcessInfoByRunIdOnly, which fills in its latest turn, parent
 * run and first child run.
 */
namespace ExpressOA.Data
{
    /// <summary>
    /// 工作的步骤信息：TurnId 当前（最近）一次到达，PrevRunId 上级工作，NextRunId 第一个下级工作
    /// </summary>
    public class FlowRunProcessInfo
    {
        public long RunId { get; set; }

        public int TurnId { get; set; }

        public int PrevRunId { get; set; }

        public int NextRunId { get; set; }
    }
}
