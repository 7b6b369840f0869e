/*
 * Serves one attachment by id to a signed-in user. The row comes from EmailService. CMS files pass
 * CmsPosts.CanRead and are streamed from CmsPosts.FileContent. Other files are read from disk
 * under OfficeStorage.OfficeFilesPath after an EmailService.CanReadAttachment check.
 */
using Brasator.FlowCore.Office;
using ExpressOA.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.attachment
{
    /// <summary>
    /// 附件下载：页面链接的 /attachment/{附件编号}/{文件名}（附件编号为附件表 org_attachment 一个文件的 id，视图 attachment
    /// 的 attachment_id）。邮件的附件只有发件人与收件人能下载；文章（CMS）的文件在对象存储中，能阅读该文章的用户可下载。
    /// </summary>
    [Authorize]
    public class indexModel : PageModel
    {
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intAttachmentId { get; set; }

        public IActionResult OnGet()
        {
            DataRow row = new EmailService().GetAttachmentFile(intAttachmentId);
            // A missing row, or a content_type that is not a non-empty string, falls back to
            // application/octet-stream.
            string strContentType = row?["content_type"] is string strType && strType != "" ? strType : "application/octet-stream";
            if (row != null && row["attach_type"].ToString() == CmsPosts.AttachType)
            {
                // CMS files skip the local file check, since their content comes from
                // CmsPosts.FileContent.
                if (!CmsPosts.CanRead(ExpressOA.Base.Common.ConvertStrToLong(row["attachment_id"].ToString(), 0)))
                    return Forbid();
                return File(CmsPosts.FileContent(row["file_path"].ToString()), strContentType, row["name"].ToString());
            }
            // file_path 可为绝对路径（邮件附件），或相对附件存储目录的路径
            string strPath = row == null ? "" : Path.Combine(OfficeStorage.OfficeFilesPath ?? "", row["file_path"].ToString());
            // A missing row or file returns 404 before the read permission check runs.
            if (row == null || !System.IO.File.Exists(strPath))
                return NotFound();
            // A user id that does not parse becomes 0, the ConvertStrToLong default.
            if (!new EmailService().CanReadAttachment(row["attachment_id"].ToString(), ExpressOA.Base.Common.ConvertStrToLong(ExpressOA.Base.Common.getUserId(HttpContext), 0)))
                return Forbid();
            return PhysicalFile(strPath, strContentType, row["name"].ToString());
        }
    }
}
