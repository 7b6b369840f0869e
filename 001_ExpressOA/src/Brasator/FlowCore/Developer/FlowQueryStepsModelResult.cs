/*
 * Carries the result of querying one flow's step configuration: the queried flow, whether it
 * exists (true unless set otherwise), its steps, return code, error text and elapsed time as text.
 */
using System.Collections.Generic;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 查询某流程所有步骤配置的结果
    /// </summary>
    public class FlowQueryStepsModelResult
    {
        public string ReturnCode { get; set; }

        /// <summary>
        /// 所查流程
        /// </summary>
        public long FlowId { get; set; }

        /// <summary>
        /// 流程是否存在
        /// </summary>
        public bool IsExist { get; set; } = true;

        /// <summary>
        /// This has no initializer, so it stays null until the query assigns it.
        /// </summary>
        public List<FlowStepItem> FlowStepsModelList { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// 方法总耗时
        /// </summary>
        public string TotalMilliseconds { get; set; }
    }
}
