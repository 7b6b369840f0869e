/*
 * Serves attachments for the open API pages. Each method finds the file's row and disk path,
 * applies its access rule, and returns a PhysicalFile whose content type comes from the stored
 * name's extension. Passing the name as the download name makes the response an attachment;
 * passing null lets the browser show it inline. A missing row and a missing file both give the
 * same localized 404.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Code
{
    /// <summary>
    /// 开放接口 webapi/v2 的附件下载与预览页面的共同工作：isDownload 时作为下载（带文件名），否则在浏览器中预览；
    /// 找不到附件时回 404（localizer 为页面的提示）
    /// </summary>
    public static class WebApiFile
    {
        /// <summary>
        /// 流程附件：只给页面已向其显示过该文件（或其附件组）的用户
        /// </summary>
        public static ActionResult FlowFile(PageModel page, IStringLocalizer localizer, string strGuid, bool isDownload)
        {
            DataTable dtb = Brasator.FlowCore.FlowFilesDao.SelectByFileGuid(strGuid);
            if (dtb.Rows.Count == 0)
            {
                // An unknown guid gets a 404 before any access check runs.
                return page.NotFound(localizer["Attachment info does not exist in database."].Value);
            }
            // Access is allowed if the user's access list holds either this file's guid or the
            // guid of its attachment group.
            if (!Brasator.FlowCore.WorkflowFileAccessId.Contains(page.User.Identity.Name, strGuid) && !Brasator.FlowCore.WorkflowFileAccessId.Contains(page.User.Identity.Name, Convert.ToString(dtb.Rows[0]["attachment_id"])))
            {
                return page.StatusCode(StatusCodes.Status403Forbidden);
            }
            string strName = Convert.ToString(dtb.Rows[0]["name"]);
            // The disk path is the guid's storage folder joined with the stored name.
            string strTemp = Path.Combine(Brasator.FlowCore.WorkflowStorage.GetSavedPath(strGuid), strName);
            if (!System.IO.File.Exists(strTemp))
            {
                return page.NotFound(localizer["Attachment info does not exist in database."].Value);
            }
            return page.PhysicalFile(strTemp, CommonBuilder.GetFileContentType(Path.GetExtension(strName)), isDownload ? strName : null);
        }

        /// <summary>
        /// 个人办公附件：开放接口用登录 Cookie 认证；只给上传者本人和被允许的用户；限时地址（OpenWebAPI.PreSigned*）不需登录
        /// </summary>
        public static ActionResult OfficeFile(PageModel page, IStringLocalizer localizer, string strGuid, bool isDownload)
        {
            // The row is loaded only when expires and signature pass the presigned check;
            // otherwise an empty table makes the next test fail without a lookup.
            DataTable dtbPreSigned = new Brasator.FlowCore.OpenWebAPI().CheckPreSigned(strGuid, page.Request.Query["expires"], page.Request.Query["signature"])
                ? Brasator.FlowCore.Office.OfficeFilesDao.SelectByFileGuid(strGuid) : new DataTable();
            // A valid presigned link whose file exists is served without any login.
            if (dtbPreSigned.Rows.Count > 0 && System.IO.File.Exists(Brasator.FlowCore.Office.OfficeStorage.GetFilePath(dtbPreSigned.Rows[0])))
            {
                string strFileName = dtbPreSigned.Rows[0]["name"].ToString();
                return page.PhysicalFile(Brasator.FlowCore.Office.OfficeStorage.GetFilePath(dtbPreSigned.Rows[0]), CommonBuilder.GetFileContentType(Path.GetExtension(strFileName)), isDownload ? strFileName : null);
            }
            // Anything else, including a failed signature, needs a signed-in user; otherwise the
            // response is 401.
            if (page.User.Identity?.IsAuthenticated != true)
            {
                return page.Unauthorized();
            }
            CommonBuilder commonBuilder = new(new HostConfig(page.HttpContext));
            // The async lookups are waited on synchronously because this method returns a plain
            // ActionResult.
            DataTable dtb = commonBuilder.GetAttachmentInfoAsync(strGuid).GetAwaiter().GetResult();
            string strTemp = commonBuilder.GetAttachmentPathAsync(strGuid).GetAwaiter().GetResult();
            if (dtb.Rows.Count == 0 || !System.IO.File.Exists(strTemp))
            {
                return page.NotFound(localizer["Attachment info does not exist in database."].Value);
            }
            string strName = dtb.Rows[0]["name"].ToString();
            return page.PhysicalFile(strTemp, CommonBuilder.GetFileContentType(Path.GetExtension(strName)), isDownload ? strName : null);
        }
    }
}
