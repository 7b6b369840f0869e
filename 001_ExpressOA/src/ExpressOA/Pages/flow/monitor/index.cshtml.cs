using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ExpressOA.Common;
using ExpressOA.Data;
using ExpressOA.Models;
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

        public int ajaxInterval = 2000;

        public int TotalItems;

        public string strListText;

        public string strMessage;

        public void OnGet()
        {
            int intCurrUserId = this.GetOnlineUserId();
            if (intFlowId > 0) {
                strFlowId = intFlowId.ToString();
            }

            FlowData fd = new FlowData(HttpContext);
            listFlowId = fd.GetMonitorFlowCategory(HttpContext, true, false, true);
        }

        public string TimeoutCss(long runId, int prcsId, int timeout, string strCssClassName)
        {
            string strBody = TimePass(
                FlowData.GetFlowProcessCurrentLocalTime(runId, prcsId, timeout));
            if (strBody == ""
                || strBody == "0000"
                || strBody.Contains("-") == false
                )
                return "";

            return string.Format("<span class=\"{0}\">{1}</span>", strCssClassName, strBody);
        }

        public string formatUserNameWithDeptName(string userName, string deptName) {
            return string.Format("{0}<span class=\"text_deptname\">({1})</span>",
                userName, string.IsNullOrEmpty(deptName) ? "无部门" : deptName);
        }

        public string CostTime(
                long runId,
                int prcsId,
                int timeout)
        {
            string strBody = TimePass(
                FlowData.GetFlowProcessCostTime(runId, prcsId, timeout));
            if (strBody == ""
                || strBody == "0000"
                || strBody.Contains("-") == false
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
            string strBody = "";
            if (DateTime.Compare(prcsTime, TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.Local, TimeZoneInfo.Utc)) >= 0)
            {
                TimeSpan span = prcsTime - TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.Local, TimeZoneInfo.Utc);
                strBody = TimeSpanFormat(span);
            }
            return strBody;
        }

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
