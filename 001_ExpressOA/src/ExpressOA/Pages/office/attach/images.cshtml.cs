/*
 * Streams a stored attachment as a download, with its path resolved from the id query value. If
 * the file is missing, the page renders with the HTML-encoded id and a localized error. Otherwise
 * the content type comes from the file extension.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Text.Encodings.Web;

namespace ExpressOA.Pages.office.attach
{
    [Authorize]
    public partial class imagesModel : PageModel
    {
        private readonly IStringLocalizer<imagesModel> _stringLocalizer;
        public imagesModel(IStringLocalizer<imagesModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public string attachmentId { get; set; }

        private string strText;

        public string strMessage;

        public ActionResult OnGetAsync()
        {
            CommonBuilder commonBuilder = new(_HostConfig);
            string strAttachmentPath = commonBuilder.GetAttachmentPathAsync(attachmentId).GetAwaiter().GetResult();
            if (!System.IO.File.Exists(strAttachmentPath))
            {
                HtmlEncoder htmlEncoder = HtmlEncoder.Default;
                strMessage = $"{htmlEncoder.Encode(attachmentId)} - {_stringLocalizer["An error occurred while processing your request."]}";
                return Page();
            }
            string a = Path.GetExtension(strAttachmentPath);
            string fileContentType = GetFileContentType(a);
            // The file is opened read-only with FileShare.Read, so other readers of the same file
            // are not blocked.
            FileStream stream = new(strAttachmentPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true);
            // Passing a file name makes the response a named attachment download. The
            // FileStreamResult disposes the stream once it has been written.
            return File(stream, fileContentType, Path.GetFileName(strAttachmentPath));
        }
    }
}
