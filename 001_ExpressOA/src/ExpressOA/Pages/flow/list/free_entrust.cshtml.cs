/*
 * Hands the current free-flow step to exactly one other person, who then handles it and receives a
 * bulletin. Fill loads the run and, for operators, the passed steps and the current step id.
 * OnPost checks the target, calls the engine to change the user, and then confirms the change by
 * checking that the target is now an operator of the step. Only after that check does it notify
 * the target and reload the passed steps.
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
    public class free_entrustModel : PageModel
    {
        private readonly IStringLocalizer<free_entrustModel> _stringLocalizer;

        public free_entrustModel(IStringLocalizer<free_entrustModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        private long longFlowId = 0;
        public string strRunName = "";
        public DataView dvwPassed;
        private string strUserId = "";
        public string strCurrentPrcsId = "";
        /// <summary>
        /// The chosen person's id from the form; more than one id is rejected.
        /// </summary>
        [BindProperty]
        public string ToId { get; set; }

        public string strMessage;

        public void OnGet()
        {
            Fill();
        }

        private WorkflowRunInfo Fill()
        {
            strUserId = User.Identity.Name;
            WorkflowRunInfo info = new WorkflowRunInfo(longRunId, strUserId);
            strRunName = info.RunName;
            longFlowId = info.FlowId;
            if (!info.IsOp)
            {
                strMessage = string.IsNullOrEmpty(info.strError) ? "无当前工作的办理权限！" : info.strError;
                return info;
            }
            dvwPassed = WorkflowCore.RunProcessFreePassed(longRunId).DefaultView;
            strCurrentPrcsId = info.PrcsId.ToString();
            return info;
        }

        /// <summary>
        /// 移交给 ToId（一位人员）：当前步骤由他接手办理，并通知他
        /// </summary>
        public void OnPost()
        {
            WorkflowRunInfo info = Fill();
            if (!info.IsOp)
                return;
            // Example: " 12," trims to "12"; "12,15" keeps its inner comma and is rejected below.
            string strTo = (ToId ?? "").Trim().Trim(',');
            // Rejects empty input, handing work to oneself, and more than one person.
            if (strTo == "" || strTo == strUserId || strTo.Contains(','))
            {
                strMessage = "请选择一位接手的人员";
                return;
            }
            WorkflowCore.RunProcessUserChange(longRunId, info.PrcsId, strUserId, strTo);
            // The user change is checked afterwards: if the target is not an operator of the step,
            // the id did not match a person and the handover is reported as failed.
            if (!WorkflowCore.IsOp(longRunId, info.PrcsId, strTo))
            {
                strMessage = "移交失败：人员不存在";
                return;
            }
            FlowData fd = new FlowData(HttpContext);
            // The bulletin text names the sender via ConvertIdToName2 and links to the run's get
            // page, so the recipient can open the work directly.
            fd.SendBulletin(HttpContext, int.Parse(strUserId), strTo, "", "", "工作移交：" + FlowData.ConvertIdToName2(HttpContext, "USER", int.Parse(strUserId)) + " 移交给您的工作 " + strRunName,
                "/flow/list/get?id=" + longRunId, "0", DateTime.Now.ToString(), (int)longRunId, "", "");
            strMessage = "工作已移交";
            // Reloaded so the page shows the handover.
            dvwPassed = WorkflowCore.RunProcessFreePassed(longRunId).DefaultView;
        }
    }
}
