/*
 * Receives an image from the rich-text editor, stores it in the object store bucket under a newly
 * generated key, and answers with JSON of the form { uploaded, fileName, url }, or { uploaded: 0,
 * error.message } when it refuses. Request bodies and multipart bodies of up to 20971520 bytes are
 * accepted, and this endpoint does not require the antiforgery token.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    [Authorize]
    [IgnoreAntiforgeryToken]
    [RequestSizeLimit(20971520)]
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)]
    public class upload_imageModel : PageModel
    {
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
        {
        }

        /// <summary>
        /// The parameter name must match the form field "upload" for model binding to fill it.
        /// </summary>
        /// <summary>
        /// 富文本编辑器上传的图片存入对象存储（upload/ancmt/images/），返回 { uploaded, fileName, url }
        /// </summary>
        public ActionResult OnPost(IFormFile upload)
        {
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(ZalvaDex.OA.MyOfficeDefine.OFFICE_ANNT, ZalvaDex.OA.MyOfficeDefine.PRIV_UPDATE))
            {
                return new JsonResult(new { uploaded = 0, error = new { message = "没有管理公告的权限!" } });
            }
            // Rejects a missing or empty file, a name that fails IsValidUploadedFilename, and any
            // content type that does not start with "image/". A null content type is treated as
            // empty, so it is rejected too.
            if (upload == null || upload.Length == 0 || !ZalvaDex.OA.UploadHelper.IsValidUploadedFilename(upload)
                || !(upload.ContentType ?? "").StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                return new JsonResult(new { uploaded = 0, error = new { message = "请上传图片文件!" } });
            }
            // The stored name is a GUID in "N" format (32 hex digits) plus the uploaded extension
            // in lower case, so "Photo.PNG" is stored as a GUID name ending in ".png". Apart from
            // the extension, the key does not depend on the uploaded name.
            string strKey = "upload/ancmt/images/" + Guid.NewGuid().ToString("N") + Path.GetExtension(upload.FileName).ToLowerInvariant();
            using Amazon.S3.AmazonS3Client client = ZalvaDex.Code.Tools.GetOssClient();
            new ZalvaDex.Code.OSS().OssUploadDir(client, ZalvaDex.Define.SYS_PARA.OSS_BUCKET, strKey, upload.FileName);
            return new JsonResult(new
            {
                uploaded = 1,
                fileName = Path.GetFileName(upload.FileName),
                url = client.Config.ServiceURL.TrimEnd('/') + "/" + ZalvaDex.Define.SYS_PARA.OSS_BUCKET + "/" + strKey
            });
        }
    }
}
