/*
 * Serves a thumbnail image for the attachment chosen by the guid query value, at the width and
 * height given by w and h. It resolves the attachment path, asks for the matching thumbnail path,
 * and streams that file as an image/png download. If the thumbnail file does not exist, the page
 * renders with the encoded guid and a localized error.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Text.Encodings.Web;

namespace ExpressOA.Pages.office.attach
{
    [Authorize]
    public partial class thumbnailModel : PageModel
    {
        private readonly IStringLocalizer<thumbnailModel> _stringLocalizer;
        public thumbnailModel(IStringLocalizer<thumbnailModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "guid", SupportsGet = true)]
        public string strGuid { get; set; }

        /// <summary>
        /// If h or w is absent or not numeric, these stay at 0.
        /// </summary>
        [BindProperty(Name = "h", SupportsGet = true)]
        public int imageHeight { get; set; }

        [BindProperty(Name = "w", SupportsGet = true)]
        public int imageWidth { get; set; }

        private string strText;

        private int intThumbnailHeight = 300;

        private int intThumbnailWidth = 400;

        public  string strMessage;

        public ActionResult OnGetAsync()
        {
            CommonBuilder commonBuilder = new(this._HostConfig);
            string strAttachmentPath = commonBuilder.GetAttachmentPathAsync(strGuid).GetAwaiter().GetResult();
            int imgHeight = imageHeight;
            int imgWidth = imageWidth;
            // Width is passed before height here, the reverse of the order in which the two values
            // are read.
            string strThumbnailPath = GetThumbnailPath(strAttachmentPath, imgWidth, imgHeight);
            if (!System.IO.File.Exists(strThumbnailPath))
            {
                HtmlEncoder htmlEncoder = HtmlEncoder.Default;
                strMessage = $"{htmlEncoder.Encode(strGuid)} - {_stringLocalizer["An error occurred while processing your request."]}";
                return Page();
            }
            FileStream stream = new(strThumbnailPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true);
            Response.Headers.Append("content-disposition", "attachment");
            return File(stream, "image/png", Path.GetFileName(strThumbnailPath));
        }
    }
}
