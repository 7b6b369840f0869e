/*
 * Receives an image uploaded from the CKEditor dialog for learning posts and returns it inline
 * instead of storing it. The response is a script that calls the parent window's CKEDITOR callback
 * with a data URL, or with an empty string when nothing usable arrived.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Code;
using ExpressOA.Base;

namespace ExpressOA.Pages.office.mgmt.cms.learning
{
    [Authorize]
    [RequestSizeLimit(20971520)]
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
    [IgnoreAntiforgeryToken]
    public class upload_imageModel : PageModel
    {
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }


        private int intTypeId => ExpressOA.Models.CmsPosts.SectionTypeId(Brasator.FlowCore.Office.PostType.Learning);

        public ActionResult OnPost(IFormFile upload)
        {
            // 与规章制度的编辑器图片相同：图片以 data URL 交给编辑器
            const string strMsg = "<script type=\"text/javascript\">window.parent.CKEDITOR.tools.callFunction( arguments[1], '{0}');</script>";
            // A missing or empty upload gives null before any conversion. The byte limit 20971520
            // is 20 × 1024 × 1024, which matches the request limits on the class.
            byte[] imgBytes = upload == null || upload.Length <= 0 ? null : ExpressOA.Code.Misc.FileFormat.GetRightImage(upload.OpenReadStream());
            // An oversized or null result is sent as an empty URL; otherwise the bytes are
            // Base64-encoded and labelled image/png.
            return Content(string.Format(strMsg, imgBytes == null || imgBytes.Length > 20971520 ? "" : "data:image/png;base64," + Convert.ToBase64String(imgBytes)), "text/html");
        }

    }

}
