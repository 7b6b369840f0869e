/*
 * Ends a free flow through FlowApi.RunAction. The engine is asked to complete the current step,
 * and success is judged afterwards by whether the user still has current work on the run.
 */
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 自由流程签核：主办人结束工作（同 free_complete 页面）
    /// </summary>
    public class FreeStepsSign
    {
        private readonly HttpContext httpContext;
        private readonly long workflowId;
        private readonly string userId;

        public FreeStepsSign(HttpContext httpContext, long workflowId, string userId)
        {
            this.httpContext = httpContext;
            this.workflowId = workflowId;
            this.userId = (userId ?? "").Trim();
        }

        public FlowRunActionResult Result()
        {
            return FlowApi.RunAction(httpContext, workflowId, userId, info =>
            {
                WorkflowCore.RunProcessFreeStepsComplete(workflowId, info.PrcsId, userId);
                // Any current work still left for the user means the completion did not take
                // effect, and it is reported with the host-only error.
                return WorkflowCore.GetCurrentWorkByRunId(userId, workflowId).Rows.Count == 0 ? "" : "Only the host can end the workflow.";
            });
        }
    }
}
