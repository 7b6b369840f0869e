/*
 * Sends a stored attachment, located through the guid query value, to the browser for viewing in
 * place. The page itself renders only when the resolved path has no file, and then shows a
 * localized error prefixed with "PDF".
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Text.Encodings.Web;

namespace ExpressOA.Pages.office.attach
{
    [Authorize]
    public partial class previewModel : PageModel
    {
        private readonly IStringLocalizer<previewModel> _stringLocalizer;
        public previewModel(IStringLocalizer<previewModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strGuid { get; set; }

        private string strText;

        public string strMessage;

        public ActionResult OnGetAsync()
        {
            CommonBuilder commonBuilder = new(this._HostConfig);
            string strAttachmentPath = commonBuilder.GetAttachmentPathAsync(strGuid).GetAwaiter().GetResult();
            if (!System.IO.File.Exists(strAttachmentPath))
            {
                HtmlEncoder htmlEncoder = HtmlEncoder.Default;
                strMessage = $"{htmlEncoder.Encode("PDF")} - {_stringLocalizer["An error occurred while processing your request."]}";
                return Page();
            }
            string a = Path.GetExtension(strAttachmentPath);
            // The content type is looked up from the extension of the stored path, not fixed to
            // PDF.
            string fileContentType = GetFileContentType(a);
            System.IO.FileStream stream = new(strAttachmentPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true);
            // No download name is given, so the browser decides whether to display the stream
            // inline. The result disposes the stream after writing.
            return File(stream, fileContentType);
        }
    }
}
