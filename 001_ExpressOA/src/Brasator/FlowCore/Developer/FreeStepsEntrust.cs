using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 自由流程委托他人签核：把当前步骤移交给 toUserId
    /// </summary>
    public class FreeStepsEntrust
    {
        private readonly HttpContext httpContext;
        private readonly long workflowId;
        private readonly string userId;
        private readonly string toUserId;

        public FreeStepsEntrust(HttpContext httpContext, long workflowId, string userId, string toUserId)
        {
            this.httpContext = httpContext;
            this.workflowId = workflowId;
            this.userId = (userId ?? "").Trim();
            this.toUserId = (toUserId ?? "").Trim();
        }

        public FlowRunActionResult Result()
        {
            return FlowApi.RunAction(httpContext, workflowId, userId, info =>
            {
                return FixedStepsEntrust.Entrust(httpContext, workflowId, userId, toUserId, info);
            });
        }
    }
}
