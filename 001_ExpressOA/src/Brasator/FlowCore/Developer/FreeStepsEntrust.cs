/*
 * Adds no behaviour of its own: the constructor passes all four arguments to FixedStepsEntrust, so
 * a free flow is entrusted the same way as a fixed one.
 */
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 自由流程委托他人签核：把当前步骤移交给 toUserId（同固定步骤流程的 FixedStepsEntrust）
    /// </summary>
    public class FreeStepsEntrust : FixedStepsEntrust
    {
        public FreeStepsEntrust(HttpContext httpContext, long workflowId, string userId, string toUserId) : base(httpContext, workflowId, userId, toUserId)
        {
        }
    }
}
