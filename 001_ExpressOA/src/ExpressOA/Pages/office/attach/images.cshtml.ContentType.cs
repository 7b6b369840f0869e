/*
 * Builds a fresh HostConfig on each access and maps file extensions to content types through
 * CommonBuilder.
 */
namespace ExpressOA.Pages.office.attach
{
    /// <summary>
    /// 附件内嵌显示（页面的另一半）
    /// </summary>
    public partial class imagesModel
    {
        private HostConfig _HostConfig => new(HttpContext);

        private string GetFileContentType(string strExt) => CommonBuilder.GetFileContentType(strExt);
    }
}
