/*
 * Forwards the current step of a free flow through FlowApi.RunAction, which passes the step info
 * to the lambda. The lambda validates the targets, asks the engine to forward, and checks that the
 * user no longer holds the work. It returns an empty string when done and an error message
 * otherwise.
 */
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 自由流程转审他人签核：转交到下一步（步骤号加一），toUserId（逗号分隔，第一位主办）办理（同 free_forward 页面）
    /// </summary>
    public class FreeStepsForward
    {
        private readonly HttpContext httpContext;
        private readonly long workflowId;
        private readonly string userId;
        private readonly string toUserId;

        public FreeStepsForward(HttpContext httpContext, long workflowId, string userId, string toUserId)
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
                // Example: "5, 7,5" becomes [5, 7], because entries are trimmed, empty ones
                // dropped and duplicates removed, with the first id kept as the host.
                string[] toIds = toUserId.Split(",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct().ToArray();
                // If FlowApi.GetUser cannot resolve any one id, the whole request is rejected
                // before anything changes.
                if (toIds.Length == 0 || toIds.Any(id => FlowApi.GetUser(id) == null))
                    return "toUserId must name users at work.";
                // The next step number is the current PrcsId plus one.
                WorkflowCore.RunProcessForward(workflowId, info.PrcsId, userId, string.Join(",", toIds), info.PrcsId + 1, 1, 0, "");
                // If the user still has current work on this run after forwarding, the forward is
                // reported as refused because the user is not the host.
                if (WorkflowCore.GetCurrentWorkByRunId(userId, workflowId).Rows.Count > 0)
                    return "Only the host can forward the work.";
                // Users are notified only after the forward has gone through.
                FlowApi.Notify(httpContext, userId, string.Join(",", toIds), "工作待办理：" + info.RunName, workflowId);
                return "";
            });
        }
    }
}
