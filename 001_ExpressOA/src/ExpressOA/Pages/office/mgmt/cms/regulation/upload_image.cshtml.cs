/*
 * Receives an image upload from CKEditor and replies with a script that hands the image back to
 * the editor as a base64 PNG data URI. The stream is passed through FileFormat.GetRightImage. When
 * that yields bytes and the upload is not empty, the bytes are checked against the configured size
 * limit. Otherwise an empty URL is returned.
 */
using ExpressOA.Base;
using ExpressOA.BusinessRules;
using ExpressOA.Code.Misc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace ExpressOA.Pages.office.mgmt.cms.regulation
{
    [Authorize]
    [IgnoreAntiforgeryToken]
    [RequestSizeLimit(20971520)]
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
    public class upload_imageModel : PageModel
    {
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

        #region "初始設定 v3.0"

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        public ActionResult OnPost(IFormFile upload)
        {
            // Converts the configured megabytes to bytes; for example, 5 becomes 5,242,880.
            long intMaxFileSize =
                HttpContext.RequestServices.GetRequiredService<IOptions<MySqlData>>().Value.intMaxFileSize * 1024 *
                1024;

            // The stream is read before the length check, and a null result leads to the empty-URL
            // reply.
            var imgBytes = FileFormat.GetRightImage(upload.OpenReadStream());

            if (upload.Length > 0 && imgBytes != null)
            {
                // 檢查檔案大小
                const string strMsg =
                    "<script type=\"text/javascript\">window.parent.CKEDITOR.tools.callFunction( arguments[1], 'data:image/png;base64,{0}');</script>";
                long decodeImgSize = imgBytes.Length;
                // The limit applies to the bytes GetRightImage returns, not to the uploaded
                // length; an oversized image gets a data URI with no payload.
                if (decodeImgSize > intMaxFileSize)
                    return Content(string.Format(strMsg, Convert.ToBase64String(new byte[0])), "text/html");
                return Content(string.Format(strMsg, Convert.ToBase64String(imgBytes)), "text/html");
            }

            return Content(
                "<script type=\"text/javascript\">window.parent.CKEDITOR.tools.callFunction( arguments[1], '');</script>",
                "text/html");
        }

        #endregion
    }
}
