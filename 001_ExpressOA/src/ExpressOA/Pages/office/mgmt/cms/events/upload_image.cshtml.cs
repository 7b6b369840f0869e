/*
 * Accepts image uploads for the CMS events area and returns JSON that a rich text editor can use.
 * OnPost checks each posted file's extension and name, stores it through FunAttachment.FileAttach
 * for the current user's department, and builds a public URL from the request's own URL and the
 * upload path settings.
 */
using ZalvaDex.Code;
using ZalvaDex.Unrestricted;
using ZalvaDex.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaDex.Pages.office.mgmt.cms.events
{
    /// <summary>
    /// Both limits are 20 × 1024 × 1024 = 20971520 bytes. The handler needs an authenticated user
    /// but no antiforgery token.
    /// </summary>
    [Authorize]
    [RequestSizeLimit(20971520)]  // 20MB
    [RequestFormLimits(MultipartBodyLengthLimit = 20971520)]  // 20MB
    [IgnoreAntiforgeryToken]
    public class  upload_imageModel : PageModel
    {
        private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

        public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

        public ActionResult OnPost(IFormFile upload)
        {
                string pathLocale = Tools.GetPathLocale();

                //images 是否为合法的图片
                List<string> images = new() { ".gif", ".jpg", ".jpeg", ".png" };

                // Files are read from the form collection directly rather than from the upload
                // parameter.
                var uploads = HttpContext.Request.Form.Files;
                int i = 0;
                string strFileNewName = "";
                string FileExtName = "";
                DateTime d;
                Random r = new();
                string FileName = "";

                // A null or empty file ends the loop, and the response is built from the files
                // stored before it.
                foreach (var file in uploads)
                {
                    //验证图片格式是否合法
                    if (file == null || file.Length == 0)
                    {
                        break;
                    }

                    // The extension is compared exactly with the four list entries; anything else
                    // ends the request with MSG_UPLOAD_INVALID.
                    FileExtName = Tools.GetFileExtName(file.FileName);

                    d = DateTime.Now;

                    // Date and time parts are joined without zero padding, followed by
                    // r.Next(999), a value from 0 to 998, and the extension.
                    FileName = Convert.ToString(d.Year) + d.Month + d.Day + d.Hour + d.Minute + d.Second + d.Millisecond + r.Next(999) + FileExtName;
                    if (images.Contains(FileExtName))
                    {
                        if (!OA.UploadHelper.IsValidUploadedFilename(file))
                        {
                            return new OkObjectResult(new { success = false, message = _stringLocalizer["MSG_UPLOAD_INVALID"] });
                        }

                        //将文件保存到服务器的物理路径
                        using var stream = file.OpenReadStream();
                        // FileAttach returns the stored name that is used in the URL; i counts the
                        // files stored so far.
                        strFileNewName = OA.Unrestricted.FunAttachment.FileAttach(
                            OA.MyOfficeDefine.MODULE_MGMT,
                            OA.Skin1.MySkin.PostDeptId,
                            OA.Skin1.MySkin.PostUserId,
                            OA.Skin1.MySkin.PostUser,
                            OA.Unrestricted.FunAttachment.GetUploadMode(),
                            OA.MyOfficeDefine.OFFICE_CMS,
                            Convert.ToString(OA.MyOfficeDefine.OFFICE_CMS_TYPE[2]),
                            "",  // subject
                            1,
                            0,
                            0,
                            stream,
                            FileName);

                        i++;
                    }
                    else
                    {
                        return new OkObjectResult(new { success = false, message = _stringLocalizer["MSG_UPLOAD_INVALID"] });
                    }
                }

                string strServerURL = OA.HttpHelper.GetUrl(HttpContext.Request);
                // Drops the last path segment, so ".../events/upload_image" becomes ".../events/".
                strServerURL = strServerURL.Substring(0, strServerURL.Length - System.IO.Path.GetFileName(strServerURL).Length);

                // The URL points at the last stored file under the NEWS upload folder of the
                // user's department.
                string strFileNewName2 = strServerURL + Define.SYS_PARA.UPLOAD_PATH + Define.SYS_PARA.NEWS + "/" + OA.Skin1.MySkin.PostDeptId + "/" + strFileNewName;

                // When two or more files are stored, "?<count>" is appended, for example "?2".
                return new OkObjectResult(new { uploaded = 1, url = strFileNewName2 + (i >= 2 ? "?" + i : "") });

            

        }
    }
}
