/*
 * Carries the result of querying all nodes of a running flow, as the shared header fields plus a
 * list of FlowRunStepItem entries. It is a plain data holder with no behaviour.
 */
using System.Collections.Generic;


namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 查询流程运行中的所有节点
    /// </summary>
    public class FlowQueryRunStepsResult
    {
        /// <summary>
        /// The return codes are strings: 001 for success and 002 for failure.
        /// </summary>
        private string returnCode;
        /// <summary>
        /// 返回代码
        /// 成功：001
        /// 失败：002
        /// </summary>
        public string ReturnCode { get => returnCode; set => returnCode = value; }
        private long workflowId;
        /// <summary>
        /// 基础流程ID
        /// </summary>
        public long WorkflowId { get => workflowId; set => workflowId = value; }
        private string workflowName;
        /// <summary>
        /// 基础流程名称
        /// </summary>
        public string WorkflowName { get => workflowName; set => workflowName = value; }
        /// <summary>
        /// Defaults to true, as does the permission flag below, so a not-found or no-permission
        /// result must set it to false explicitly.
        /// </summary>
        private bool isExist = true;
        /// <summary>
        /// 是否存在 true:存在 false:不存在
        /// </summary>
        public bool IsExist { get => isExist; set => isExist = value; }
        private bool isHaveViewOrPrintPermissions = true;
        /// <summary>
        /// 是否有查看或者打印权限 true:有 false:没有
        /// </summary>
        public bool IsHaveViewOrPrintPermissions { get => isHaveViewOrPrintPermissions; set => isHaveViewOrPrintPermissions = value; }
        /// <summary>
        /// Has no initializer, so the list is null until the producer assigns it.
        /// </summary>
        private List<FlowRunStepItem> flowRunStepsList;
        /// <summary>
        /// 流程运行步骤项
        /// </summary>
        public List<FlowRunStepItem> FlowRunStepsList { get => flowRunStepsList; set => flowRunStepsList = value; }
        private string errorMessage;
        /// <summary>
        /// 返回的消息;
        /// </summary>
        public string ErrorMessage { get => errorMessage; set => errorMessage = value; }
        /// <summary>
        /// The elapsed time is held as text, not as a number.
        /// </summary>
        private string totalMillliseconds;
        /// <summary>
        /// 方法运行总共花费的时间（单位毫秒）
        /// </summary>
        public string TotalMilliseconds { get => totalMillliseconds; set => totalMillliseconds = value; }
    }
}
