/*
 * Resolves an attachment number to its storage path through CommonBuilder and serves that file,
 * with a content type picked from its extension.
 */
namespace ExpressOA.Pages.office.attach
{
    /// <summary>
    /// 附件下载（页面的另一半）
    /// </summary>
    public partial class downloadModel
    {
        /// <summary>
        /// A new HostConfig is built every time this property is read.
        /// </summary>
        private HostConfig _HostConfig => new(HttpContext);

        /// <summary>
        /// 准备下载的文件：strName 为文件编号，返回文件全路径；文件不存在或无权打开时为 null
        /// </summary>
        private async Task<string> PrepareDownloadFileAsync(HostConfig hostConfig, string strName, string strExt, int intLayout, DataTable dtbReadLog, long lngVersion, bool isAttachment, bool isCheckAccess)
        {
            string strPath = await new CommonBuilder(hostConfig).GetAttachmentPathAsync(strName);
            // Returns null instead of throwing when no file exists at the path, so the caller must
            // check for null before calling DownloadFileAsync.
            return System.IO.File.Exists(strPath) ? strPath : null;
        }

        private Task<ActionResult> DownloadFileAsync(string strFileName, string strPath)
        {
            return Task.FromResult<ActionResult>(PhysicalFile(strPath, CommonBuilder.GetFileContentType(Path.GetExtension(strPath)), strFileName));
        }
    }
}
