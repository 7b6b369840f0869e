/*
 * Gives the fixed result strings the upload page returns for success, error, removal and an empty
 * upload, plus a HostConfig built anew on each access.
 */
namespace ExpressOA.Pages.office.attach
{
    /// <summary>
    /// 上传到临时目录（页面的另一半）：返回的 Result 值
    /// </summary>
    public partial class uploaderModel
    {
        private HostConfig _HostConfig => new(HttpContext);

        private static object GetSuccessResult() => "success";

        private static object GetErrorResult() => "error";

        private static object GetRemovedResult() => "removed";

        private static string GetNoFilesMessage() => "No files uploaded.";
    }
}
