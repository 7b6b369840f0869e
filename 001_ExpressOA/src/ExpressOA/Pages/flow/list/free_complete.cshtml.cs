/*
 * Ends a free-flow run on behalf of the signed-in user. Fill loads the run and, for operators of
 * the current step, the passed steps. OnPost asks the engine to complete the steps, then decides
 * which message to show by checking whether the user still has current work on the run. The passed
 * steps are reloaded after the attempt.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Brasator.FlowCore;
using ExpressOA.Data;

namespace ExpressOA.Pages.flow.list
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class free_completeModel : PageModel
    {
        private readonly IStringLocalizer<free_completeModel> _stringLocalizer;

        public free_completeModel(IStringLocalizer<free_completeModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        private long longFlowId = 0;
        public string strRunName = "";
        public DataView dvwPassed;

        public string strMessage;

        public void OnGet()
        {
            Fill();
        }

        private WorkflowRunInfo Fill()
        {
            // The identity name is the user id passed to the workflow engine.
            WorkflowRunInfo info = new WorkflowRunInfo(longRunId, User.Identity.Name);
            strRunName = info.RunName;
            longFlowId = info.FlowId;
            if (!info.IsOp)
            {
                strMessage = string.IsNullOrEmpty(info.strError) ? "无当前工作的办理权限！" : info.strError;
                return info;
            }
            dvwPassed = WorkflowCore.RunProcessFreePassed(longRunId).DefaultView;
            return info;
        }

        /// <summary>
        /// 结束工作（主办人，或没有主办人时任一经办人）
        /// </summary>
        public void OnPost()
        {
            WorkflowRunInfo info = Fill();
            if (!info.IsOp)
                return;
            // The engine may decline to end the run; the check below finds out what happened.
            WorkflowCore.RunProcessFreeStepsComplete(longRunId, info.PrcsId, User.Identity.Name);
            // If the user still has a current-work row after completing, the run did not end,
            // which the page reports as only the host being able to end it.
            strMessage = WorkflowCore.GetCurrentWorkByRunId(User.Identity.Name, longRunId).Rows.Count == 0 ? "工作已结束" : "只有主办人可以结束工作";
            // Reloaded so the page shows the state after the completion attempt.
            dvwPassed = WorkflowCore.RunProcessFreePassed(longRunId).DefaultView;
        }
    }
}
