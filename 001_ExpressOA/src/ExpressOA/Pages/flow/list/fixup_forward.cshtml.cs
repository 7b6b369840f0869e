/*
 * Forwards a fixed-route workflow run to a chosen next step, or ends the run when the chosen step
 * is 0. Both handlers call Fill first. Fill loads the run for the signed-in user. Only when that
 * user is an operator of the current step does it also load the passed steps, the candidate next
 * steps and the host candidates for the selected step. OnPost then checks the posted step against
 * the list Fill has just rebuilt. It either ends the run, or resolves the recipients, forwards the
 * run and sends notices, and finally reloads the passed steps so the page shows the new state.
 */
using ExpressOA.Base;
using ExpressOA.Code;
using System.Globalization;
using Brasator.FlowCore;
using ExpressOA.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Data;
using System.Text.Encodings.Web;

namespace ExpressOA.Pages.flow.list
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class fixup_forwardModel : PageModel
    {
        private readonly IStringLocalizer<fixup_forwardModel> _stringLocalizer;

        public fixup_forwardModel(IStringLocalizer<fixup_forwardModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from the query string on GET as well as POST, because the page is first opened by
        /// a link that carries run_id.
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        /// <summary>
        /// Only the step the caller asks for; the step actually chosen comes back from NextSteps as
        /// intPrcsTo.
        /// </summary>
        [BindProperty(Name = "prcs_to", SupportsGet = true)]
        public string strPrcsTo { get; set; }

        private long longFlowId = 0;
        private string strAutoName = "";
        private string strAutoId = "";

        /// <summary>
        /// The step the form posts back. OnPost accepts it only if it parses as an int and equals
        /// the Value of an item in listFlowPrcs, so "0" works only when that list offers ending.
        /// </summary>
        [BindProperty]
        public string strRealPrcsTo { get; set; }

        public string strRunName = "";
        public string strCurrentPrcsId = "";
        public string strCurrentPrcsName = "";
        public string strCurrentUserName = "";
        public string strSelectFlowPrcs = "";

        /// <summary>
        /// Step number chosen by NextSteps. 0 means ending the run, which hides the user selection
        /// and turns the button into "结束工作".
        /// </summary>
        public int intPrcsTo = 0;

        /// <summary>
        /// Posted values do not survive for operators, because Fill replaces this list on every
        /// request before OnPost validates against it.
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listFlowPrcs { get; set; }
        [BindProperty]
        public bool isFirstGetDoIt { get; set; } = true;

        public int intUserFilter = 0;
        private bool isSmsExist = false;
        private bool isNotifyExist = false;

        private bool isIE = false;

        public int intAutoType = 0;

        private List<SelectListItem> listPrcsItems;
        private List<SelectListItem> listUserItems;

        private string selPrcsUserName = "";
        private string selPrcsUserId = "";
        [BindProperty]
        public string strToUserId { get; set; }
        /// <summary>
        /// Host chosen on the form. OnPost passes it to Recipients together with strPrcsUserId, and
        /// it marks the host flag only if it ends up first in the recipient list.
        /// </summary>
        [BindProperty]
        public string strHostUserId { get; set; }
        [BindProperty]
        public List<SelectListItem> listHostUserId { get; set; }
        /// <summary>
        /// Comma-separated operator ids from the form; Recipients decides which of them are valid
        /// for the step.
        /// </summary>
        [BindProperty]
        public string strPrcsUserId { get; set; }
        [BindProperty]
        public string strPrcsUserName { get; set; }

        private string strTips = "";
        private string strMsgType = "";

        public int intUserLock = 0;

        private bool isSendMessage = false;
        private string strUserId = "";

        /// <summary>
        /// Passed to Notify after a forward; isWorkflowNoticeCreateUser also decides whether the
        /// creator is told when the run ends.
        /// </summary>
        [BindProperty]
        public bool isNotification { get; set; } = true;
        [BindProperty]
        public bool isWorkflowNoticeCreateUser { get; set; } = true;
        [BindProperty]
        public bool isWorkflowNoticeAllUser { get; set; } = true;
        public bool isTopDefault = false;

        /// <summary>
        /// Steps already passed. OnPost rebuilds it after forwarding so the page shows the new
        /// step.
        /// </summary>
        public DataView dvwPassed;

        public string strPrcsMessage = "";

        public string strUserPrompt;
        public bool isUserVisible;
        public bool isNotificationVisible;
        public string strLitButton;
        public string strScript;

        public string strMessage { get; set; }

        public void OnGet()
        {
            Fill();
            // 缺省主办人：步骤的默认主办人，没有时为第一位可选的人员
            strHostUserId ??= selPrcsUserId;
            // Marks the list item that matches the host as Selected so the dropdown shows it. The
            // null-conditional skips this when Fill stopped early or the run is ending, because
            // listHostUserId is then never filled.
            listHostUserId?.ForEach(item => item.Selected = item.Value == strHostUserId);
        }

        /// <summary>
        /// 当前步骤、经过的步骤、可转去的步骤（prcs_to 为所选，缺省第一项）及其可选的经办人；不是经办人时只有信息
        /// </summary>
        private WorkflowRunInfo Fill()
        {
            // The identity name is used as the numeric user id; OnPost later passes it to
            // int.Parse.
            strUserId = User.Identity.Name;
            WorkflowRunInfo info = new WorkflowRunInfo(longRunId, strUserId);
            strRunName = info.RunName;
            longFlowId = info.FlowId;
            // Non-operators get only the run name and a message; every other field keeps its
            // default, and OnPost stops on the same check.
            if (!info.IsOp)
            {
                strMessage = string.IsNullOrEmpty(info.strError) ? "无当前工作的办理权限！" : info.strError;
                return info;
            }
            // The UI culture selects localized step names for the passed-steps view and the
            // next-step list.
            string strCulture = CultureInfo.CurrentUICulture.Name;
            strCurrentPrcsId = info.PrcsId.ToString();
            strCurrentPrcsName = info.PrcsName;
            strCurrentUserName = User.FindFirst(System.Security.Claims.ClaimTypes.GivenName)?.Value;
            dvwPassed = WorkflowCore.RunProcessFixupPassed(longRunId, strCulture).DefaultView;
            listFlowPrcs = FixupForwardStep.NextSteps(longRunId, info.PrcsId, strCulture, strPrcsTo, out intPrcsTo);
            strSelectFlowPrcs = intPrcsTo.ToString();
            // When no next step is chosen (0), there is no one to select, so the user panel stays
            // hidden and no step rules are loaded.
            isUserVisible = intPrcsTo != 0;
            isNotificationVisible = true;
            if (isUserVisible)
            {
                // Loads the chosen step's selection rules: user filter, auto-selection type, lock,
                // default host and the list of host candidates.
                FixupForwardStep step = new FixupForwardStep(longRunId, intPrcsTo);
                intUserFilter = step.intUserFilter;
                intAutoType = step.intAutoType;
                intUserLock = step.intUserLock;
                isTopDefault = step.isTopDefault;
                listHostUserId = step.listHostUserId;
                selPrcsUserId = step.strHostUserId;
                strUserPrompt = step.strUserPrompt;
            }
            strLitButton = intPrcsTo == 0 ? "结束工作" : "转交";
            return info;
        }

        /// <summary>
        /// 转交到所选步骤（strRealPrcsTo）：主办人 strHostUserId 与经办人 strPrcsUserId（逗号分隔）须为该步骤可选的人员；
        /// 所选为“结束”（0）时结束工作。按所选通知下一步经办人、创建人、全部经办过的人员
        /// </summary>
        public void OnPost()
        {
            // Fill runs before any checks so that info and listFlowPrcs reflect the current
            // database state rather than posted values.
            WorkflowRunInfo info = Fill();
            if (!info.IsOp)
                return;
            if (!int.TryParse(strRealPrcsTo, out int intRealPrcsTo) || !listFlowPrcs.Any(item => item.Value == intRealPrcsTo.ToString()))
            {
                strMessage = "请选择下一步骤";
                return;
            }
            FlowData fd = new FlowData(HttpContext);
            // int.Parse throws if the identity name is not numeric; the notification helpers need
            // the id as an int.
            int intUserId = int.Parse(strUserId);
            // Ending is handled before recipients are resolved, because step 0 has no operators.
            if (intRealPrcsTo == 0)
            {
                WorkflowCore.RunProcessFixedStepsComplete(longRunId, info.PrcsId, strUserId);
                if (isWorkflowNoticeCreateUser)
                    FixupForwardStep.NotifyCreateUser(HttpContext, fd, intUserId, longRunId, "工作已结束：" + strRunName);
                strMessage = "工作已结束";
                return;
            }
            // Keeps only the posted host and operators that are valid for the target step; an
            // empty result stops the forward with a prompt.
            List<string> listTo = FixupForwardStep.Recipients(longRunId, intRealPrcsTo, strHostUserId, strPrcsUserId);
            if (listTo.Count == 0)
            {
                strMessage = "请选择经办人";
                return;
            }
            // Example: host "12 " and recipients ["12","15"] gives isHost true, because the host
            // is trimmed before comparing with the first recipient. The two flag arguments below
            // are then (1,0); otherwise they are (0,2).
            bool isHost = !string.IsNullOrEmpty(strHostUserId) && listTo[0] == strHostUserId.Trim();
            WorkflowCore.RunProcessForward(longRunId, info.PrcsId, strUserId, string.Join(",", listTo), intRealPrcsTo, isHost ? 1 : 0, isHost ? 0 : 2, "");
            FixupForwardStep.Notify(HttpContext, fd, intUserId, longRunId, strRunName, listTo, isNotification, isWorkflowNoticeCreateUser, isWorkflowNoticeAllUser);
            strMessage = "工作已转交";
            // Reloaded after the forward so the passed steps include the step just created.
            dvwPassed = WorkflowCore.RunProcessFixupPassed(longRunId, CultureInfo.CurrentUICulture.Name).DefaultView;
        }
    }
}
