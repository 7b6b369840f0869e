/*
 * Lists the reports the signed-in user has sent, ten per page, newest report_time first. Two
 * public helpers turn attachments into HTML. DisplayAttachment turns a comma-separated id list
 * into spans, each with a type icon, a name and a readable size from FormatSize. With cloud
 * storage enabled the name is plain text; otherwise it is a link into the file domain.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.workreport.sent
{
    [Authorize]
    public partial class indexModel(IStringLocalizer<indexModel> stringLocalizer) : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer = stringLocalizer;
        public long TotalItems = 0;
        public int PageSize = 10;
        public string strPager = "";

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 0;

        /// <summary>
        /// Ceiling division: 25 reports give (25 + 9) / 10 = 3 pages, and 0 reports give 0.
        /// </summary>
        public long TotalPages => (TotalItems + PageSize - 1) / PageSize;

        public DataTable dtbReport = new();

        public string strMessage = "";

        public void OnGet()
        {
            HttpCookie();

            // Page numbers below 1 become 1.
            if (CurrentPage <= 0)
            {
                CurrentPage = 1;
            }

            // Only the ids are fetched, to get the count.
            DataTable dtbReportCount = CommonBusiness.SelectDataTable("SELECT report_id FROM app_office_workreport WHERE report_from_cre=" + lngLoginCode + " ORDER BY report_time DESC", "");
            if (dtbReportCount.Rows.Count > 0)
            {
                TotalItems = dtbReportCount.Rows.Count;

                // The first argument is TotalItems - (CurrentPage - 1) * PageSize: 25 reports on
                // page 3 give 25 - 20 = 5.
                dtbReport = CommonBusiness.SelectDataTable((TotalItems - (CurrentPage - 1) * PageSize), PageSize, "SELECT * FROM app_office_workreport WHERE report_from_cre=" + lngLoginCode + " ORDER BY report_time DESC", "");
            }
        }

        /// <summary>
        /// Format file size
        /// </summary>
        /// <param name="size">Size</param>
        public string FormatSize(long size)
        {
            // Each step divides by 1024 and formats with N2. For example, 1536 bytes gives 1.5,
            // shown as "1.50KB"; values under 1024 keep whole bytes, such as "512B".
            if (size < 1024)
            {
                return size + "B";
            }
            else if (size < 1024 * 1024)
            {
                return Format.Numeric((double)size / 1024, "N2").ToString() + "KB";
            }
            else if (size < 1024 * 1024 * 1024)
            {
                return Format.Numeric((double)size / 1024 / 1024, "N2").ToString() + "MB";
            }
            else
            {
                // Anything from 1024^3 bytes up is shown in GB.
                return Format.Numeric((double)size / 1024 / 1024 / 1024, "N2").ToString() + "GB";
            }
        }

        /// <summary>
        /// Display attachment
        /// </summary>
        /// <param name="attachmentId">Attachment id</param>
        /// <param name="strCss">CSS class</param>
        /// <returns>Displayed attachment</returns>
        public string DisplayAttachment(string attachmentId, string strCss)
        {
            string strAttachFile = "";
            // Each comma-separated id is trimmed and looked up on its own. Unknown ids are
            // skipped, and only the first matching row is used.
            string[] strAttachment = attachmentId.Split(",");
            for (int i = 0; i < strAttachment.Length; i++)
            {
                DataTable dtbAttachment = CommonBusiness.SelectDataTable("SELECT * FROM app_filemng_file WHERE attachment_id = '" + CommonBusiness.FilterString(strAttachment[i].Trim()) + "'", "");
                if (dtbAttachment.Rows.Count > 0)
                {
                    // An empty strCss gives a span with no class.
                    if (strCss != "")
                    {
                        strAttachFile = strAttachFile + "<span class=\"" + strCss + "\"><img src=\"" + ImageExtension(dtbAttachment.Rows[0]["file_ext"].ToString()) + "\" />&nbsp;&nbsp;";
                    }
                    else
                    {
                        strAttachFile = strAttachFile + "<span><img src=\"" + ImageExtension(dtbAttachment.Rows[0]["file_ext"].ToString()) + "\" />&nbsp;&nbsp;";
                    }
                    // With cloud storage the name is shown without a link, as the upload name, a
                    // dash and file_name.
                    if (CommonBusiness.AllowStorage == true)
                    {
                        // The (long) cast unboxes file_size, so the column must come back as a
                        // 64-bit integer.
                        strAttachFile = strAttachFile + System.Net.WebUtility.HtmlEncode(CloudStorage.GetUploadFileName(dtbAttachment.Rows[0]["file_name"].ToString()) + "-" + dtbAttachment.Rows[0]["file_name"]) + " (" + FormatSize((long)dtbAttachment.Rows[0]["file_size"]) + ")</span>\n";
                    }
                    else
                    {
                        // The link is the file domain, tenant, file_path, "/", file_guid and
                        // file_ext, HTML-encoded.
                        strAttachFile = strAttachFile + "<a href=\"" + System.Net.WebUtility.HtmlEncode(Public.GetFileDomain() + tenant + dtbAttachment.Rows[0]["file_path"] + "/" + dtbAttachment.Rows[0]["file_guid"] + dtbAttachment.Rows[0]["file_ext"]) + "\" target=\"_blank\">" + System.Net.WebUtility.HtmlEncode(dtbAttachment.Rows[0]["file_name"].ToString()) + "</a> (" + FormatSize((long)dtbAttachment.Rows[0]["file_size"]) + ")</span>\n";
                    }
                }
            }

            return strAttachFile;
        }
    }
}
