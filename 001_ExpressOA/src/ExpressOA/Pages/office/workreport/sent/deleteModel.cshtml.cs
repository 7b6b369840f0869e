/*
 * Deletes a work report sent by the signed-in user, together with its attachment records, then
 * redirects to the sent list. The report is removed only when report_from_cre equals lngLoginCode.
 * Every path ends in a redirect to ./ that keeps the pager value.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.workreport.sent
{
    [Authorize]
    public partial class deleteModel(IStringLocalizer<deleteModel> stringLocalizer) : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer = stringLocalizer;

        private long lngReportCreator = 0;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intReportId { get; set; } = 0;

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 0;

        public void OnGet()
        {
            HttpCookie();

            if (intReportId > 0)
            {
                DataTable dtbReport = CommonBusiness.SelectDataTable("SELECT * FROM app_office_workreport WHERE report_id=" + intReportId, "");
                if (dtbReport.Rows.Count > 0)
                {
                    lngReportCreator = Convert.ToInt64(dtbReport.Rows[0]["report_from_cre"]);
                    // Anyone but the sender falls through to the redirect, and nothing is deleted.
                    if (lngReportCreator == lngLoginCode)
                    {
                        string strSql = "";
                        // report_attach is a comma-separated id list. "a1, b2" leads to two
                        // lookups, of "a1" and "b2" after trimming.
                        string strId = CommonBusiness.FilterString(dtbReport.Rows[0]["report_attach"].ToString().Trim());
                        if (strId != "")
                        {
                            string[] strAttachment = strId.Split(",");
                            for (int i = 0; i < strAttachment.Length; i++)
                            {
                                DataTable dtbAttachment = CommonBusiness.SelectDataTable("SELECT * FROM app_filemng_file WHERE attachment_id = '" + CommonBusiness.FilterString(strAttachment[i].Trim()) + "'", "");
                                if (dtbAttachment.Rows.Count > 0)
                                {
                                    // With cloud storage on, the stored copy in the
                                    // office/workreport folder is deleted by file_name before its
                                    // record is queued for removal.
                                    if (CommonBusiness.AllowStorage == true)
                                    {
                                        string[] strFoldName = { "office/workreport" };
                                        CloudStorage.DeleteFile(strFoldName, dtbAttachment.Rows[0]["file_name"].ToString());
                                    }
                                    // Deletes are collected into one batch. Ids with no file row
                                    // add nothing.
                                    strSql = strSql + "DELETE FROM app_filemng_file WHERE attachment_id = '" + CommonBusiness.FilterString(strAttachment[i].Trim()) + "';\n";
                                }
                            }
                        }

                        // The report row is deleted last, in the same Execute call as its file
                        // records.
                        strSql = strSql + "DELETE FROM app_office_workreport WHERE report_id=" + intReportId + ";\n";

                        CommonBusiness.Execute(strSql, "");
                    }
                }

                // Redirects to the same page whether or not anything was deleted.
                Response.Redirect("./?pager=" + CurrentPage);
                Response.End();
            }
            else
            {
                Response.Redirect("./?pager=" + CurrentPage);
                Response.End();
            }
        }
    }
}
