/*
 * Carries the result of a v1 creation. Its JSON members share names with the v2 result, and
 * JsonIgnore aliases expose the same values under other names. Each alias reads and writes the
 * backing property, so setting RunId changes WorkflowId and the reverse.
 */
namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// v1 创建流程的结果（与 v2 的结果同名成员：ReturnCode、WorkflowId、WorkflowName、ErrorMessage）
    /// </summary>
    public class FlowCreateResultV1
    {
        /// <summary>
        /// The result starts as a failure, so one returned early, before anything succeeds, reports
        /// failure.
        /// </summary>
        public string ReturnCode { get; set; } = FlowApi.Failure;

        public long WorkflowId { get; set; }

        public string WorkflowName { get; set; }

        public int FlowId { get; set; }

        public string RunNo { get; set; }

        public string ErrorMessage { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public string Error { get => ErrorMessage; set => ErrorMessage = value; }

        /// <summary>
        /// Setting Success to true stores FlowApi.Success and false stores FlowApi.Failure; any
        /// other code reads back as false.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public bool Success { get => ReturnCode == FlowApi.Success; set => ReturnCode = value ? FlowApi.Success : FlowApi.Failure; }

        [System.Text.Json.Serialization.JsonIgnore]
        public long RunId { get => WorkflowId; set => WorkflowId = value; }

        [System.Text.Json.Serialization.JsonIgnore]
        public string RunName { get => WorkflowName; set => WorkflowName = value; }

        [System.Text.Json.Serialization.JsonIgnore]
        public string RUN_NO { get => RunNo; set => RunNo = value; }
    }
}
