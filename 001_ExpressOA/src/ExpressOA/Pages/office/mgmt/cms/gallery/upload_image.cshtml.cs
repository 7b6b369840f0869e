/*
 * Accepts one image upload from the editor dialog. It answers with a script that hands the image
 * back to the parent window's editor callback as a base64 data URL. The request body and multipart
 * limits are both 20971520 bytes (20 × 1024 × 1024), and antiforgery validation is turned off for
 * this POST.
 */
using System.Web;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

using Amazon.S3.Model;

using Amazon.S3;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.office.mgmt.cms.gallery
{
    [Authorize]
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
    [RequestSizeLimit(20971520)]
    [IgnoreAntiforgeryToken]
    public class upload_imageModel : PageModel
    {
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Gallery);

        public ActionResult OnPost(IFormFile upload) 
        {
            // 与规章制度的编辑器图片相同：图片以 data URL 交给编辑器
            const string strMsg = "<script type=\"text/javascript\">window.parent.CKEDITOR.tools.callFunction( arguments[1], '{0}');</script>";
            // A null or zero-length upload skips conversion. Otherwise GetRightImage turns the
            // stream into the bytes that are embedded below.
            byte[] imgBytes = upload == null || upload.Length <= 0 ? null : ExpressOA.Code.Misc.FileFormat.GetRightImage(upload.OpenReadStream());
            // The callback receives an empty string when there is no image or when the converted
            // bytes exceed 20971520. The data URL always declares image/png, whatever format was
            // uploaded.
            return Content(string.Format(strMsg, imgBytes == null || imgBytes.Length > 20971520 ? "" : "data:image/png;base64," + Convert.ToBase64String(imgBytes)), "text/html");
        }

    }
}
