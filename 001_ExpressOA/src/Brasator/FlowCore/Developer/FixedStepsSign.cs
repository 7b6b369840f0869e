/*
 * Ends a fixed-step work item from its current step when the engine lists step 0 as a next step,
 * then notifies the creator. FixedStepsForward also calls Complete when forwarding to step 0.
 */
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 固定步骤流程签核：当前步骤可以结束工作时由主办人结束工作（同 fixup_forward 选“结束”）
    /// </summary>
    public class FixedStepsSign
    {
        private readonly HttpContext httpContext;
        private readonly long workflowId;
        private readonly string userId;

        public FixedStepsSign(HttpContext httpContext, long workflowId, string userId)
        {
            this.httpContext = httpContext;
            this.workflowId = workflowId;
            this.userId = (userId ?? "").Trim();
        }

        public FlowRunActionResult Result()
        {
            return FlowApi.RunAction(httpContext, workflowId, userId, Complete);
        }

        internal string Complete(WorkflowRunInfo info)
        {
            if (!WorkflowCore.RunProcessFixupNextInfo(workflowId, info.PrcsId, null).AsEnumerable().Any(dr => Convert.ToInt32(dr["prcs_id"]) == 0))
                return "This step cannot end the workflow.";
            WorkflowCore.RunProcessFixedStepsComplete(workflowId, info.PrcsId, userId);
            // The engine leaves end_time empty when the caller may not end the work, so an empty
            // end_time is read as a refusal.
            if (FlowApi.GetRun(workflowId)?["end_time"] == DBNull.Value)
                return "Only the host can end the workflow.";
            // The first creator row receives the notice.
            FlowApi.Notify(httpContext, userId, Convert.ToString(WorkflowCore.CreateUser(workflowId).Rows[0]["user_id"]), "工作已结束：" + info.RunName, workflowId);
            return "";
        }
    }
}
