/*
 * Forwards a free-flow run to the next step, numbered one after the current step, with the people
 * chosen on the form. Fill loads the run and, for operators, the passed steps, the current user
 * name and the next step number. OnPost cleans the posted id list, forwards, and then treats any
 * remaining current work for this user as a failed forward. Only after a successful forward does
 * it send a bulletin to the new operators and reload the passed steps.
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
    public class free_forwardModel : PageModel
    {
        private readonly IStringLocalizer<free_forwardModel> _stringLocalizer;

        public free_forwardModel(IStringLocalizer<free_forwardModel> stringLocalizer)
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
        public string strCurrentUserName = "";
        public string strNextPrcsId = "";    //判断下一步是接收还是办理
        /// <summary>
        /// Comma-separated person ids; the first one is the host.
        /// </summary>
        [BindProperty]
        public string ToId { get; set; }

        public string strMessage;

        public void OnGet()
        {
            Fill();
        }

        /// <summary>
        /// 工作、经过的步骤、当前步骤与下一步的步骤号；不是经办人时只有信息
        /// </summary>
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
            strCurrentUserName = User.FindFirst(System.Security.Claims.ClaimTypes.GivenName)?.Value;
            // Free-flow steps follow each other by number; for example, current step 3 gives next
            // step 4, the same number OnPost forwards to.
            strNextPrcsId = (info.PrcsId + 1).ToString();
            return info;
        }

        /// <summary>
        /// 转交给 ToId（人员编号，逗号分隔；第一位为主办人）：工作进入下一步，并通知他们
        /// </summary>
        public void OnPost()
        {
            WorkflowRunInfo info = Fill();
            if (!info.IsOp)
                return;
            // Example: ToId "5, 7,,5,12" posted by user 12 gives "5,7": entries are trimmed, and
            // empty entries, the sender and duplicates are dropped while order is kept.
            string strTo = string.Join(",", (ToId ?? "").Split(',').Select(id => id.Trim()).Where(id => id != "" && id != strUserId).Distinct());
            if (strTo == "")
            {
                strMessage = "请选择经办人";
                return;
            }
            // The target step is computed the same way as strNextPrcsId, so the page shows the
            // step that is actually created.
            WorkflowCore.RunProcessForward(longRunId, info.PrcsId, strUserId, strTo, info.PrcsId + 1, 1, 0, "");
            // A successful forward leaves the sender with no current work on the run. A remaining
            // row means the engine refused, either because the ids were invalid or because the
            // sender is not the host.
            if (WorkflowCore.GetCurrentWorkByRunId(strUserId, longRunId).Rows.Count > 0)
            {
                strMessage = "转交失败：经办人无效或不是主办人";
                return;
            }
            // Sent to every cleaned id at once, with a link back to the run's get page.
            new FlowData(HttpContext).SendBulletin(HttpContext, int.Parse(strUserId), strTo, "", "", "工作待办理：" + strRunName, "/flow/list/get?id=" + longRunId, "0",
                DateTime.Now.ToString(), (int)longRunId, "", "");
            strMessage = "工作已转交";
            dvwPassed = WorkflowCore.RunProcessFreePassed(longRunId).DefaultView;
        }
    }
}
