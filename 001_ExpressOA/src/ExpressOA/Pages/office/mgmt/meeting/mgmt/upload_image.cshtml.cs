/*
 * Takes an image from the rich-text editor as a multipart post and stores it in a new attachment
 * folder under a random name. It records the file as a richtext attachment and returns JSON with
 * uploaded, fileName and a URL. The URL is built from the file_guid of the stored row.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Localization;
namespace ExpressOA.Pages.office.mgmt.meeting.mgmt;

[Authorize]
[RequestSizeLimit(20 * 1024 * 1024)]
[RequestFormLimits(MultipartBodyLengthLimit = 20 * 1024 * 1024)]
[IgnoreAntiforgeryToken]
public class upload_imageModel : PageModel
{
    private readonly IStringLocalizer<upload_imageModel> _stringLocalizer;

    public upload_imageModel(IStringLocalizer<upload_imageModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// The parameter name "upload" must match the form field name, or the file binds as null.
    /// </summary>
    /// <summary>
    /// 富文本编辑器上传的图片存为附件（类型 richtext），回应 { uploaded, fileName, url }
    /// </summary>
    public ActionResult OnPost(IFormFile upload)
    {
        if (upload == null || upload.Length == 0 || !(upload.ContentType ?? "").StartsWith("image/", StringComparison.OrdinalIgnoreCase))
        {
            return new JsonResult(new { uploaded = 0, error = new { message = _stringLocalizer["Upload an image file."].Value } });
        }
        HostConfig hostConfig = new HostConfig(HttpContext);
        // The stored name is a new 32-digit Guid plus the original extension in lower case, so
        // photo.PNG becomes <guid>.png. A file with no extension gets a bare Guid as its name.
        string strName = Guid.NewGuid().ToString("N") + Path.GetExtension(Path.GetFileName(upload.FileName)).ToLowerInvariant();
        string strPath = Brasator.FlowCore.Office.OfficeStorage.GenerateUniquePath(out string strAttachmentId);
        // FileMode.CreateNew throws if the file already exists instead of overwriting it.
        using (FileStream stream = new FileStream(Path.Combine(strPath, strName), FileMode.CreateNew))
        {
            upload.CopyTo(stream);
        }
        Brasator.FlowCore.Office.OfficeFilesDao.Insert(new Brasator.FlowCore.Office.OfficeFilesData
        {
            AttachmentId = strAttachmentId, AttachType = "richtext", Name = strName, UserId = hostConfig.UserId, UserName = hostConfig.UserName, DeptName = hostConfig.DeptName,
            AddTime = DateTime.Now, AddIp = hostConfig.IpAddress, ContentType = upload.ContentType, ContentLength = upload.Length
        });
        // The row just inserted is read back by attachment id, and its first row gives the
        // file_guid used in the image URL.
        string strGuid = Convert.ToString(Brasator.FlowCore.Office.OfficeFilesDao.SelectByAttachmentId(strAttachmentId).Rows[0]["file_guid"]);
        return new JsonResult(new { uploaded = 1, fileName = Path.GetFileName(upload.FileName), url = "/office/attach/images?id=" + strGuid });
    }
}
