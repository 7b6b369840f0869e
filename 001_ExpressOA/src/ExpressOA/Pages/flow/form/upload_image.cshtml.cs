/*
 * Accepts one uploaded image by POST and saves it under a name built from two form fields. It
 * records the saved file and returns JSON with uploaded=1 plus the file name and URL, or
 * uploaded=0 plus an error message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using ExpressOA.Business;

namespace ExpressOA.Pages.flow.form
{
    /// <summary>
    /// 20971520 bytes is 20 × 1024 × 1024, the same 20 MB limit that is passed to
    /// _Utils.UploadFiles.
    /// </summary>
    [RequestSizeLimit(20971520)]
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
    [IgnoreAntiforgeryToken]
    [Authorize]
    public class upload_imageModel : PageModel
    {
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;
        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public ActionResult OnPost(IFormFile upload)
        {
            string strResult;
            string strFileUrl;
            string strMessage;
            long lngFilelength;
            string strFileType;

            // Path.GetFileName keeps only the last path segment of each field, so a posted "a/b/c"
            // becomes "c".
            string strUniqueId = Path.GetFileName(HttpContext.Request.Form["uniqueId"].ToString());
            string strGuid = Path.GetFileName(HttpContext.Request.Form["txtGuid"].ToString());

            // The stored name always ends in ".png", whatever the upload's extension. For example,
            // uniqueId "u1" with txtGuid "g2" gives "u1_g2.png".
            strFileUrl = _Utils.UploadFiles(upload, _Directory.SYS_FILE_UPLOAD, $"{strUniqueId}_{strGuid}.png", 20 * 1024 * 1024);

            // UploadFiles reports failure through its return value: a result that starts with
            // _Consts.Error is sent back as the error message.
            if (strFileUrl.StartsWith(_Consts.Error) == true)
            {
                strMessage = strFileUrl;
                return new JsonResult(new
                {
                    uploaded = 0,
                    error = new
                    {
                        message = strMessage
                    }
                });
            }
            else
            {
                lngFilelength = upload.Length;

                // The file type recorded comes from the original file name's extension, in upper
                // case, not from the ".png" name the file is saved under.
                strFileType = _Tools.getFileType(Path.GetExtension(upload.FileName)).ToUpper();

                new _TSys_FileRecord().Add(strFileUrl, upload.FileName, lngFilelength, strFileType);

                strResult = $"/files/{strFileUrl}";

                return new JsonResult(new
                {
                    uploaded = 1,
                    fileName = upload.FileName,
                    url = strResult
                });
            }
        }
    }
}
