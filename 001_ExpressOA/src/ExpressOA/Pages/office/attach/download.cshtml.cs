/*
 * Looks up an attachment's database row by the guid query value, prepares a file for it and
 * streams that file back. If no row exists, or preparation yields no file name, the page renders
 * with a localized message instead. The async helpers are waited on synchronously, so the handler
 * returns its result directly.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.attach
{
    [Authorize]
    public partial class downloadModel : PageModel
    {
        private readonly IStringLocalizer<downloadModel> _stringLocalizer;
        public downloadModel(IStringLocalizer<downloadModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strGuid { get; set; }

        public string strMessage;

        private string strText;

        public ActionResult OnGetAsync()
        {
            CommonBuilder commonBuilder = new(_HostConfig);
            DataTable dtb = commonBuilder.GetAttachmentInfoAsync(strGuid).GetAwaiter().GetResult();
            if (dtb.Rows.Count != 0)
            {
                // Splitting column 0 on dots gives the two name parts: "report.pdf" yields
                // "report" and "pdf", and "a.b.c" yields "a" and "b". A value with no dot passes
                // column 5 for both parts.
                string[] strArray = dtb.Rows[0][0].ToString().Split(".");
                string text = dtb.Rows[0][5].ToString();
                int intLayout = 0;
                DataTable dtbAppReadLogData = new();
                long lngVersion = 0L;
                string strFileName = PrepareDownloadFileAsync(this._HostConfig, (strArray.Length > 1) ? strArray[0] : text, (strArray.Length > 1) ? strArray[1] : text, intLayout, dtbAppReadLogData, lngVersion, true, true).GetAwaiter().GetResult();
                if (!string.IsNullOrEmpty(strFileName))
                {
                    return DownloadFileAsync(text, strFileName).GetAwaiter().GetResult();
                }
                strMessage = _stringLocalizer["Attachment info does not exist in database."];
                return Page();
            }
            strMessage = _stringLocalizer["Attachment info does not exist in database."];
            return Page();
        }
    }
}
