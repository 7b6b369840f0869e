/*
 * Shows one work report to a reader it was addressed to. The row comes from
 * WorkReportDao.SelectByReportId with the report id and the login code. It is shown only when the
 * login equals report_to_cre or report_cc_to. strReadFlag is "1" when the fields were filled, and
 * "0" for a missing id, a missing row or any other reader.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.workreport
{
    [Authorize]
    public partial class readModel(IStringLocalizer<readModel> stringLocalizer) : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer = stringLocalizer;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intReportId { get; set; } = 0;

        /// <summary>
        /// Filled from the row only for the access check below.
        /// </summary>
        private long lngReportToCreator = 0;
        private long lngReportCcTo = 0;

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 0;

        public string strReadFlag = "";

        public string strReportTitle = "";

        public string strReportType = "";

        public string strFromName = "";

        public string strReportTime = "";

        public string strReportContent = "";

        public string strAttachment = "";

        public void OnGet()
        {
            HttpCookie();

            if (intReportId > 0)
            {
                DataTable dtbReport = Brasator.FlowCore.Office.WorkReportDao.SelectByReportId(intReportId, lngLoginCode.ToString());
                if (dtbReport.Rows.Count > 0)
                {
                    lngReportToCreator = Convert.ToInt64(dtbReport.Rows[0]["report_to_cre"]);
                    lngReportCcTo = Convert.ToInt64(dtbReport.Rows[0]["report_cc_to"]);

                    // Each column is compared as a single id, so only the main recipient or the
                    // one CC id can read.
                    if (lngReportToCreator == lngLoginCode || lngReportCcTo == lngLoginCode)
                    {
                        strReadFlag = "1";

                        strReportTitle = dtbReport.Rows[0]["report_title"].ToString();

                        // Type "1" maps to daily and "2" to weekly; any other value, empty
                        // included, shows the monthly label.
                        if (dtbReport.Rows[0]["report_type"].ToString() == "1")
                        {
                            strReportType = _stringLocalizer["strWorkDayrReport"];
                        }
                        else if (dtbReport.Rows[0]["report_type"].ToString() == "2")
                        {
                            strReportType = _stringLocalizer["strWorkWeeklyReport"];
                        }
                        else
                        {
                            strReportType = _stringLocalizer["strWorkMonthlyReport"];
                        }

                        // If the sender is not found, strFromName stays empty.
                        DataTable dtbEmployee = CommonBusiness.SelectDataTable("SELECT emp_name FROM app_employee WHERE emp_id=" + dtbReport.Rows[0]["report_from_cre"], "");
                        if (dtbEmployee.Rows.Count > 0)
                        {
                            strFromName = dtbEmployee.Rows[0]["emp_name"].ToString();
                        }

                        strReportTime = dtbReport.Rows[0]["report_time"].ToString();

                        strReportContent = dtbReport.Rows[0]["report_content"].ToString();

                        // The attachment list is rendered only when it is non-empty after
                        // filtering and trimming.
                        string strId = CommonBusiness.FilterString(dtbReport.Rows[0]["report_attach"].ToString().Trim());
                        if (strId != "")
                        {
                            strAttachment = CommonBusiness.DisplayAttachment(strId);
                        }
                    }
                    else
                    {
                        strReadFlag = "0";
                    }
                }
                else
                {
                    strReadFlag = "0";
                }
            }
            else
            {
                strReadFlag = "0";
            }
        }
    }
}
