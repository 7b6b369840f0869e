/*
 * Handles an authenticated image upload for a CMS classification and answers with JSON in every
 * case. The POST handler checks the classification id, the configured size limit, the file's
 * presence, size, extension and MIME type, and returns `uploaded = false` with a localized
 * `error.message` at the first check that fails. A file that passes is saved under a "clipped_"
 * name, either in Aliyun OSS or on local disk depending on the configured storage type. On success
 * the response carries `uploaded = true` and a URL built from the current request.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Localization;
using ZalvaDex.Common;
using ZalvaDex.Utils;
using static ZalvaDex.Common.Common;

namespace ZalvaDex.Pages.office.mgmt.cms.post
{
  /// <summary>
  /// 1048576 * 20 is 20,971,520 bytes (20 MiB), which caps the whole request and the multipart body
  /// at the framework level, before the configured per-file limit is checked.
  /// </summary>
  [RequestSizeLimit(1048576*20)]
  [RequestFormLimits(MultipartBodyLengthLimit = 1048576 * 20)]
  [IgnoreAntiforgeryToken()]
  [Authorize()]
  public class upload_imageModel : PageModel
  {
    private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

    public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
    {
      _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "type_id", SupportsGet = true)]
    public string strTypeId { get; set; }
    private string strSafeTypeId;

    public ActionResult OnPost(IFormFile upload)
    {
      // Only the first element is used; it holds the allowed extensions as one '|'-separated
      // string, which is split below.
      string strFileExt = GlobalUtils.InitUploadFileExt()[0];

      strSafeTypeId = ToSafeSQL(strTypeId);
      if (string.IsNullOrWhiteSpace(strSafeTypeId))
      {
        return new JsonResult(new {
          uploaded = false,
          error = new {
            message = _stringLocalizer["need-specify-classification"]
          }
        });
      }
      else if (strSafeTypeId.Length != 36)
      {
        return new JsonResult(new
        {
          uploaded = false,
          error = new
          {
            message = _stringLocalizer["need-specify-correct-classification"]
          }
        });
      }

      int intMaxFileSize = 20;
      intMaxFileSize = GlobalUtils.InitUploadFileMaxSize();
      // A configured limit of zero or less rejects every upload rather than disabling the limit.
      if (intMaxFileSize <= 0)
      {
        return new JsonResult(new {
          uploaded = false,
          error = new {
            message = _stringLocalizer["big-unsupported-upgrade"]
          }
        });
      }
      if (upload == null || upload.Length <= 0)
      {
        return new JsonResult(new {
          uploaded = false,
          error = new {
            message = _stringLocalizer["no-files-uploaded"]
          }
        });
      }

      // The limit is in MiB, so for example 15,728,640 bytes is 15.0 and is rejected when the
      // limit is 10.
      if (upload.Length / 1048576.00 > intMaxFileSize)
      {
        return new JsonResult(new {
          uploaded = false,
          error = new {
            message = _stringLocalizer["too-big-source-file", upload.FileName]
          }
        });
      }

      var fileName = Path.GetFileName(upload.FileName);
      var fileExt = Path.GetExtension(fileName);
      // The extension is compared without its dot and in lower case, so "Photo.JPG" gives "jpg".
      fileExt = fileExt.ToLower().Replace(".", "");
      var fileTypeValid = false;
      var strFileExtArray = strFileExt.Split('|');
       
      for (int i = 0; i < strFileExtArray.Length; i++)
      {
        var ext = strFileExtArray[i];

        // Matching is exact and case-sensitive against the configured list, so that list must be
        // in lower case.
        if (ext == fileExt)
        {
          fileTypeValid = true;
        }
      }



      if (!fileTypeValid)
      {
        return new JsonResult(new {
          uploaded = false,
          error = new {
            message = _stringLocalizer["unrecognized-file-extension",fileExt]
          }
        });
      }


      var provider = new FileExtensionContentTypeProvider();
      string headerContentType;

      // A file is rejected when the provider has no MIME type mapped to its extension; on success
      // the type found here becomes the OSS object's content type.
      if (!provider.TryGetContentType(fileName, out headerContentType))
      {
        return new JsonResult(new {
          uploaded = false,
          error = new {
            message = _stringLocalizer["file-has-macro"]
          }
        });
      }

      string strDiskFile = helper.GetRandomString();
      string strNewFile = MakeSureNewFileName(strSafeTypeId, strDiskFile, fileExt);
      string strClippedFile = "clipped_" + strNewFile;
      string strFullFile = GVariable.UploadFilePath + strSafeTypeId + @"/files/" + strNewFile;
      string strClippedFullFile = GVariable.UploadFilePath + strSafeTypeId + @"/files/" + strClippedFile;
      string strUrl = ToSafeSQLForLike(Request.Scheme) + "://" + ToSafeSQLForLike(Request.Host.ToString()) + "/" + (GVariable.AppDomainName != "" ? GVariable.AppDomainName + "/" : "")
                       + @"upload/cms/subtype/" + strSafeTypeId + "/files/" + ToSafeSQLForLike(strClippedFile);

      string fileToSave;
      int intFileLength;
      using (var stream = upload.OpenReadStream())
      {
        // The int cast fits because the request is capped at 20 MiB.
        intFileLength = (int)stream.Length;
        Byte[] bytesInStream = new Byte[intFileLength];
        stream.Read(bytesInStream, 0, intFileLength);
        // The bytes are carried as Base64 and decoded back to bytes by either storage branch.
        fileToSave = Convert.ToBase64String(bytesInStream);
      }

      GAliyunOSS OSSService = new GAliyunOSS();
      if (GVariable.strStorageType == emStorageType.Aliyun)
      {
        var key = "upload/cms/subtype/" + strSafeTypeId + "/files/" + strClippedFile;
        OSSService.PutObject(key, headerContentType, Convert.FromBase64String(fileToSave));
        // An object that cannot be found right after the put counts as a failed save.
        if (!OSSService.ExistObject(key))
          return new JsonResult(new
          {
            uploaded = false,
            error = new
            {
              message = _stringLocalizer["file-does-not-saved", upload.FileName]
            }
          });
      }
      else if (GVariable.strStorageType == emStorageType.Local)
      {
        // This creates the classification's "files" folder if it is missing and does nothing if it
        // already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(strClippedFullFile));
        System.IO.File.WriteAllBytes(strClippedFullFile, Convert.FromBase64String(fileToSave));
        if (!System.IO.File.Exists(strClippedFullFile))
          return new JsonResult(new
          {
            uploaded = false,
            error = new
            {
              message = _stringLocalizer["file-does-not-saved", upload.FileName]
            }
          });
      }
      else
      {
        return new JsonResult(new
        {
          uploaded = false,
          error = new
          {
            message = _stringLocalizer["not-correct-type", strStorageType]
          }
        });
      }

      // `strStorageType` is echoed back so the caller can tell which storage backend took the
      // file.
      return new JsonResult(new {
        uploaded = true,
        url = strUrl,
        strStorageType = strStorageType
      });
    }
  }
}
