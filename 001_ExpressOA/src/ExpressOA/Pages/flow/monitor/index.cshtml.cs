/*
 * Builds the workflow monitor page: a flow dropdown plus an HTML table of the runs the signed-in
 * user may monitor. GET loads the dropdown and the refresh interval, then takes rows from
 * WorkflowCore.Monitor, keeps those of the selected flow (or all when none is selected), and
 * counts distinct run ids. Each row becomes one HTML-encoded table row. Ended runs show only their
 * end time. Running ones show the step, the handler, and two time columns from TimeoutCss and
 * CostTime, both of which turn a DateTime into text through TimePass and TimeSpanFormat. POST
 * feeds the posted flow id back through OnGet.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using System.Text;
using Brasator.FlowCore;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ExpressOA.Common;
using ExpressOA.Data;
using ExpressOA.Extensions;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.monitor
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

#nullable disable
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { get; set; }

        [BindProperty]
        public string strFlowId { get; set; }
        [BindProperty]
        public List<SelectListItem> listFlowId
        {
            get;
            set;
        }

        /// <summary>
        /// The default 2000 is kept unless the system configuration supplies a positive integer.
        /// </summary>
        public int ajaxInterval = 2000;

        public int TotalItems;

        public string strListText;

        public string strMessage;

        public void OnGet()
        {
            int intCurrUserId = this.GetOnlineUserId();
            // A flow_id of 0 or an absent one leaves strFlowId as bound. If it is empty, the
            // filter below keeps every flow.
            if (intFlowId > 0) {
                strFlowId = intFlowId.ToString();
            }

            FlowData fd = new FlowData(HttpContext);
            listFlowId = fd.GetMonitorFlowCategory(HttpContext, true, false, true);
            // The pattern check only accepts an int value above zero. A zero, a negative, or a
            // non-int value keeps the current interval.
            ajaxInterval = new Belsalia.FlowCore.SystemConfig().AjaxInterval is int intInterval && intInterval > 0 ? intInterval : ajaxInterval;

            // 可监控的工作（所选流程）：当前步骤、经办人、期限与用时；已结束的工作只有结束时间
            StringBuilder sb = new StringBuilder();
            // The rows are materialized once so the distinct count and the loop below read the
            // same list. Flow ids are compared as strings, so "07" would not match a row whose
            // flow_id is 7.
            IEnumerable<DataRow> rows = WorkflowCore.Monitor(intCurrUserId.ToString()).Rows.Cast<DataRow>()
                .Where(dr => string.IsNullOrEmpty(strFlowId) || Convert.ToString(dr["flow_id"]) == strFlowId).ToList();
            // A run with several rows counts once. For example, rows for runs 5, 5 and 8 give
            // TotalItems 2 while three table rows are still written.
            TotalItems = rows.Select(dr => Convert.ToInt64(dr["run_id"])).Distinct().Count();
            foreach (DataRow dr in rows)
            {
                long lngRunId = Convert.ToInt64(dr["run_id"]);
                bool isEnded = dr["end_time"] != DBNull.Value;
                // A null step id shows as 0 in the step column.
                int intPrcsId = dr["prcs_id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["prcs_id"]);
                int intTimeout = Convert.ToInt32(dr["time_out"]);
                // Every database text is HTML-encoded before concatenation. For ended runs the
                // step cell shows "已结束" with the end time, and the handler, timeout and cost cells
                // are empty. The handler cell is also empty when user_id is null.
                sb.Append("<tr class=\"run\" data-run-id=\"" + lngRunId + "\"><td>" + lngRunId + "</td><td>" + HtmlEncoder.Default.Encode(Convert.ToString(dr["flow_name"])) + "</td><td>"
                    + HtmlEncoder.Default.Encode(Convert.ToString(dr["run_name"])) + "</td><td>" + formatUserNameWithDeptName(HtmlEncoder.Default.Encode(Convert.ToString(dr["begin_user_name"])),
                    HtmlEncoder.Default.Encode(Convert.ToString(dr["begin_dept_name"]))) + "</td><td class=\"prcs\">"
                    + (isEnded ? "已结束 " + Convert.ToDateTime(dr["end_time"]).ToString("yyyy-MM-dd HH:mm") : intPrcsId + ". " + HtmlEncoder.Default.Encode(Convert.ToString(dr["prcs_name"])))
                    + "</td><td>" + (isEnded || dr["user_id"] == DBNull.Value ? "" : formatUserNameWithDeptName(HtmlEncoder.Default.Encode(Convert.ToString(dr["user_name"])),
                    HtmlEncoder.Default.Encode(Convert.ToString(dr["dept_name"])))) + "</td><td>" + (isEnded ? "" : TimeoutCss(lngRunId, intPrcsId, intTimeout, "timeout"))
                    + "</td><td>" + (isEnded ? "" : CostTime(lngRunId, intPrcsId, intTimeout)) + "</td></tr>");
            }
            strListText = sb.ToString();
            if (TotalItems == 0)
                strMessage = "没有可以监控的工作";
        }

        /// <summary>
        /// 按所选流程（strFlowId）查看
        /// </summary>
        public void OnPost()
        {
            // The posted text is saved because OnGet rewrites strFlowId from the parsed number.
            // Example: "07" parses to 7 and OnGet sets "7". Restoring afterwards keeps the
            // dropdown on what was posted, while a non-numeric value becomes flow id 0.
            string strSelected = strFlowId;
            intFlowId = int.TryParse(strSelected, out int intSelected) ? intSelected : 0;
            OnGet();
            strFlowId = strSelected;
        }

        public string TimeoutCss(long runId, int prcsId, int timeout, string strCssClassName)
        {
            // An empty or "0000" body produces no markup. Otherwise the text is wrapped in a span
            // with the given CSS class.
            string strBody = TimePass(
                FlowData.GetFlowProcessCurrentLocalTime(runId, prcsId, timeout));
            if (strBody == ""
                || strBody == "0000"
                )
                return "";

            return string.Format("<span class=\"{0}\">{1}</span>", strCssClassName, strBody);
        }

        /// <summary>
        /// Both arguments are expected to be already encoded. An empty department name shows the
        /// no-department placeholder inside the parentheses.
        /// </summary>
        public string formatUserNameWithDeptName(string userName, string deptName) {
            return string.Format("{0}<span class=\"text_deptname\">({1})</span>",
                userName, string.IsNullOrEmpty(deptName) ? "无部门" : deptName);
        }

        public string CostTime(
                long runId,
                int prcsId,
                int timeout)
        {
            // This follows the same empty and "0000" rules as TimeoutCss, but returns plain text
            // without a wrapping span.
            string strBody = TimePass(
                FlowData.GetFlowProcessCostTime(runId, prcsId, timeout));
            if (strBody == ""
                || strBody == "0000"
                )
                return "";

            return string.Format("{0}", strBody);
        }

        /// <summary>
        /// strBody = d0 天 h0 时 m0 分 完成
        ///         = d0 天 h0 时 m0 分 超时
        ///         = h0 时 m0 分
        ///         = m0 分
        ///         =''  OR '0000' OR '-'
        /// </summary>
        /// <param name="prcsTime"></param>
        /// <returns></returns>
        protected string TimePass(DateTime prcsTime)
        {
            // Only times at or after the current moment, converted from local time to UTC, produce
            // text; past times give "". Example: a prcsTime 90 minutes ahead gives a span of 1:30
            // and the text "1时30分".
            string strBody = "";
            if (DateTime.Compare(prcsTime, TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.Local, TimeZoneInfo.Utc)) >= 0)
            {
                TimeSpan span = prcsTime - TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.Local, TimeZoneInfo.Utc);
                strBody = TimeSpanFormat(span);
            }
            return strBody;
        }

        /// <summary>
        /// Whole years are Days/365, and the days part is the remainder. Zero parts are left out
        /// and seconds are ignored. Example: 400 days, 2 hours, 0 minutes gives "1年35天2时". A span
        /// under one minute returns "".
        /// </summary>
        private string TimeSpanFormat(TimeSpan span)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if ((span.Days / 365) > 0)
                sb.Append(span.Days / 365 + "年");
            int intSpanDays = span.Days % 365;

            if (intSpanDays > 0)
                sb.Append(intSpanDays + "天");
            if (span.Hours > 0)
                sb.Append(span.Hours + "时");
            if (span.Minutes > 0)
                sb.Append(span.Minutes + "分");

            return sb.ToString();
        }
    }
}
