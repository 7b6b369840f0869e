/*
 * Hands the caller's current step of a fixed-step work item to another active user. Result runs
 * Entrust through FlowApi.RunAction, which first checks the signature, that the work exists, and
 * that the caller handles the step.
 */
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 固定步骤流程委托他人签核：把当前步骤移交给 toUserId（同 free_entrust 页面）
    /// </summary>
    public class FixedStepsEntrust
    {
        private readonly HttpContext httpContext;
        private readonly long workflowId;
        private readonly string userId;
        private readonly string toUserId;

        public FixedStepsEntrust(HttpContext httpContext, long workflowId, string userId, string toUserId)
        {
            this.httpContext = httpContext;
            this.workflowId = workflowId;
            // Ids are trimmed, so " 12 " and "12" count as the same user in the checks below.
            this.userId = (userId ?? "").Trim();
            this.toUserId = (toUserId ?? "").Trim();
        }

        public FlowRunActionResult Result()
        {
            return FlowApi.RunAction(httpContext, workflowId, userId, info =>
            {
                return Entrust(httpContext, workflowId, userId, toUserId, info);
            });
        }

        /// <summary>
        /// 把用户在当前步骤的办理移交给另一位在职用户并通知他；返回错误信息（空为成功）
        /// </summary>
        internal static string Entrust(HttpContext httpContext, long workflowId, string userId, string toUserId, WorkflowRunInfo info)
        {
            // The target must be non-empty, differ from the caller and be an active user.
            if (toUserId == "" || toUserId == userId || FlowApi.GetUser(toUserId) == null)
                return "toUserId must be another user at work.";
            WorkflowCore.RunProcessUserChange(workflowId, info.PrcsId, userId, toUserId);
            // The handover is confirmed by asking the engine whether the target now handles the
            // step.
            if (!WorkflowCore.IsOp(workflowId, info.PrcsId, toUserId))
                return "The work could not be handed over.";
            FlowApi.Notify(httpContext, userId, toUserId, "工作移交：" + info.RunName, workflowId);
            return "";
        }
    }
}
