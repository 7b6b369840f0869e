/*
 * Holds one flow task log entry, which FlowLogsHelper.WriteLog serializes to JSON for org_log.
 */
namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 流程任务日志：工作编号、内容、时间、耗时（秒）、标志（2 为失败）
    /// </summary>
    public class Flow_Task_Log
    {
        public string flow_run_id { get; set; }

        public object Info { get; set; }

        public DateTime ConDate { get; set; }

        public double ExecutionTime { get; set; }

        public int Flag { get; set; }
    }
}
