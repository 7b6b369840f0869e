/*
 * Receives image uploads from the CKEditor dialog and saves them under the fckimages folder. The
 * antiforgery check is skipped for this page, and the request body is capped at 20 MB. A valid
 * upload is renamed, checked by extension, written to a new file, and answered with a script that
 * gives the image URL back to the parent editor window. A missing file or an exception gives 422,
 * and a zero-length file renders the page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;

namespace ExpressOA.Pages.office.mgmt.cms.party
{
    [IgnoreAntiforgeryToken]
    [Authorize]
    [RequestSizeLimit(20_971_520)]
    [RequestFormLimits(MultipartBodyLengthLimit = 20_971_520)]
    public partial class upload_imageModel : PageModel
    {
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public ActionResult OnPost(IFormFile upload)
        {
            // This generated name is replaced before any use once a file is present.
            string strFleName = CommonClass.Get_FileName("Y");
            try
            {
                if (upload is not null)
                {
                    if (upload.Length <= 0)
                        return Page();
                    // Each run of characters other than letters, digits and dots becomes "-", so
                    // "my photo (1).JPG" becomes "my-photo-1-.JPG" with extension ".jpg".
                    strFleName = Regex.Replace(Path.GetFileName(upload.FileName), @"[^0-9a-zA-Z\.]+", "-");
                    string strExt = Path.GetExtension(strFleName).ToLowerInvariant();
                    if (strExt is not (".jpg" or ".jpeg" or ".png" or ".gif" or ".bmp" or ".webp"))
                        return new UnprocessableEntityResult();
                    // A 32-hex-digit GUID prefix keeps saved names apart even when the same file
                    // is uploaded twice.
                    strFleName = Guid.NewGuid().ToString("N") + "-" + strFleName;
                    string strFilePath = Path.Combine(_Imaga_Path + "/fckimages", strFleName);
                    {
                        // CreateNew throws if the file already exists, and the inner block closes
                        // the stream before the response is built.
                        using var fileStream = new FileStream(strFilePath, FileMode.CreateNew);
                        upload.CopyTo(fileStream);
                    }
                    string url = HttpContext.Request.PathBase + "/fckimages/" + strFleName;
                    // Calls CKEDITOR.tools.callFunction in the parent window with function number
                    // 1, the image URL and an empty message.
                    string strScript = String.Format(CultureInfo.InvariantCulture, "<script>window.parent.CKEDITOR.tools.callFunction({0}, \"{1}\", \"{2}\");</script>", 1, url, "");
                    return Content(strScript, "text/html");
                }
            }
            catch (Exception ex)
            {
                CommonClass.OutError("0", "upload-image.cshtml.cs Method - OnPost", ex.Message, ex.StackTrace, CommonClass.Get_Full_Path("Default.aspx"), enumlogSaveType.Internal_posting);
            }
            return new UnprocessableEntityResult();
        }
    }
}
