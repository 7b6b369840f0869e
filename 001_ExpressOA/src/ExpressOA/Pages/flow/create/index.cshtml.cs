/*
 * Lists the workflows the signed-in user may start, grouped by category into two HTML lists, and
 * starts a new work item from a posted flow id. OnPost checks the permission again; if it is
 * refused, it calls OnGet to rebuild the lists and then shows the page with an error. Otherwise it
 * starts the run, confirms it for the user and redirects to the new run's page.
 */
using System;
using System.Text;
using Brasator.FlowCore;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.flow.create
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public DateTime runStartTime;
        public string strLeftText;
        public string strRightText;
        public bool isFlowList;
        public string strMessage;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// 新建工作的流程与工作名称（为空时按流程的自动编号模板）
        /// </summary>
        [BindProperty(Name = "flow_id")]
        public int intFlowId { get; set; }

        [BindProperty]
        public string strRunName { get; set; }

        /// <summary>
        /// 该用户可以新建的流程：左为流程分类，右为各分类的流程
        /// </summary>
        public void OnGet()
        {
            runStartTime = DateTime.Now;
            DataTable dtbFlow = FlowTypeDao.SelectAllWithNewPopedom(User.Identity.Name);
            // An empty result still produces two empty list elements, so the page always has both
            // lists.
            isFlowList = dtbFlow.Rows.Count > 0;
            StringBuilder sbLeft = new StringBuilder("<ul id=\"flow-sorts\">");
            StringBuilder sbRight = new StringBuilder("<ul id=\"flows\">");
            // Groups keep the order in which each sort_name first appears; for example, rows of
            // categories A, B, A give "A (2)" then "B (1)" on the left, and A's two flows before
            // B's on the right.
            foreach (IGrouping<string, DataRow> sort in dtbFlow.Rows.Cast<DataRow>().GroupBy(dr => Convert.ToString(dr["sort_name"])))
            {
                sbLeft.Append("<li>" + HtmlEncoder.Default.Encode(sort.Key) + " (" + sort.Count() + ")</li>");
                foreach (DataRow dr in sort)
                {
                    // Names and descriptions are HTML-encoded so stored text renders as text
                    // inside the markup.
                    sbRight.Append("<li class=\"flow\" data-flow-id=\"" + dr["flow_id"] + "\">" + HtmlEncoder.Default.Encode(Convert.ToString(dr["flow_name"]))
                        + " <span class=\"flow-desc\">" + HtmlEncoder.Default.Encode(Convert.ToString(dr["flow_desc"])) + "</span></li>");
                }
            }
            strLeftText = sbLeft.Append("</ul>").ToString();
            strRightText = sbRight.Append("</ul>").ToString();
            if (!isFlowList)
                strMessage = "没有可以新建的流程";
        }

        /// <summary>
        /// 新建工作：该用户成为第一步的主办人，然后打开办理页面
        /// </summary>
        public IActionResult OnPost()
        {
            // The flow id comes from the posted form, so permission is checked here rather than
            // relying on what the list showed.
            if (!FlowTypeDao.IsNewPopedom(intFlowId, User.Identity.Name))
            {
                // OnGet runs first so the lists are filled again, and its message is then
                // replaced.
                OnGet();
                strMessage = "没有新建该流程的权限";
                return Page();
            }
            long lngRunId = 0;
            string strIp = new HostConfig(HttpContext).IpAddress;
            // StartWork writes the new run id into lngRunId, which stays 0 until then.
            WorkflowCore.StartWork(strRunName?.Trim(), intFlowId, null, User.Identity.Name, strIp, ref lngRunId);
            // Must follow StartWork, because it needs the id that call produced.
            WorkflowCore.ConfirmStartWork(lngRunId, 0, User.Identity.Name);
            return Redirect("/flow/list/get?id=" + lngRunId);
        }
    }
}
