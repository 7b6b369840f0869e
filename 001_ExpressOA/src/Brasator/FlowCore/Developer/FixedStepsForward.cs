/*
 * Moves a fixed-step work item from the caller's current step to a chosen next step, or ends it
 * when that step is 0. It runs inside FlowApi.RunAction and checks the target step and the
 * handlers against the engine. It then forwards the work and confirms that the engine recorded a
 * handler before notifying.
 */
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 固定步骤流程转交（同 fixup_forward 页面）：转到下一步骤 prcsTo（须为当前步骤可去的步骤；0 为结束），主办人 hostUserId 与经办人 toUserIds（逗号分隔）须为该步骤可选的人员；
    /// 没有主办人时 isFirstGetDoIt 为真则先接收者主办，否则各人会签
    /// </summary>
    public class FixedStepsForward
    {
        private readonly HttpContext httpContext;
        private readonly long workflowId;
        private readonly string userId;
        private readonly int prcsTo;
        private readonly string hostUserId;
        private readonly string toUserIds;
        private readonly bool isFirstGetDoIt;
        private readonly string culture;

        public FixedStepsForward(HttpContext httpContext, long workflowId, string userId, int prcsTo, string hostUserId, string toUserIds, bool isFirstGetDoIt, string culture)
        {
            this.httpContext = httpContext;
            this.workflowId = workflowId;
            this.userId = (userId ?? "").Trim();
            this.prcsTo = prcsTo;
            this.hostUserId = (hostUserId ?? "").Trim();
            this.toUserIds = toUserIds ?? "";
            this.isFirstGetDoIt = isFirstGetDoIt;
            this.culture = culture;
        }

        public FlowRunActionResult Result()
        {
            return FlowApi.RunAction(httpContext, workflowId, userId, info =>
            {
                // The target must be among the engine's next steps for the current step.
                if (!WorkflowCore.RunProcessFixupNextInfo(workflowId, info.PrcsId, culture).AsEnumerable().Any(dr => Convert.ToInt32(dr["prcs_id"]) == prcsTo))
                    return "prcsTo is not a next step of the current step.";
                // Step 0 goes through FixedStepsSign.Complete, which notifies the creator instead
                // of new handlers.
                if (prcsTo == 0)
                    return new FixedStepsSign(httpContext, workflowId, userId).Complete(info);
                // The host comes first, blanks and duplicates are dropped, and then each id must
                // pass the engine's check for that step. For example, host "5" with "7, 5,,9"
                // gives 5, 7, 9 before that check.
                List<string> listTo = new[] { hostUserId }.Concat(toUserIds.Split(",")).Select(id => (id ?? "").Trim()).Where(id => id != "").Distinct()
                    .Where(id => WorkflowCore.RunProcessByUserVerify(workflowId, prcsTo, id)).ToList();
                if (listTo.Count == 0)
                    return "No handler of the next step was given.";
                // The host counts only if it passed the check; because it was first in the list,
                // it then stays at index 0.
                bool isHost = hostUserId != "" && listTo[0] == hostUserId;
                // With a host the mode is 0; without one it is 1 when isFirstGetDoIt is set, else
                // 2.
                WorkflowCore.RunProcessForward(workflowId, info.PrcsId, userId, string.Join(",", listTo), prcsTo, isHost ? 1 : 0, isHost ? 0 : isFirstGetDoIt ? 1 : 2, "");
                // The forward is confirmed by looking for an op_flag "1" row at the target step;
                // if there is none, the caller was not allowed to forward.
                if (!WorkflowCore.GetAllRunPrcs(workflowId).AsEnumerable().Any(dr => Convert.ToInt32(dr["prcs_id"]) == prcsTo && Convert.ToString(dr["op_flag"]) == "1"))
                    return "Only the host can forward the work.";
                FlowApi.Notify(httpContext, userId, string.Join(",", listTo), "工作待办理：" + info.RunName, workflowId);
                return "";
            });
        }
    }
}
