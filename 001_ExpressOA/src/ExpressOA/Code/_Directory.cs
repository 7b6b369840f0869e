using Brasator.FlowCore.Office;

namespace ExpressOA.Code
{
    /// <summary>
    /// 系统的存储目录
    /// </summary>
    public static class _Directory
    {
        /// <summary>
        /// 系统上传的文件（编辑器中的图片等）：附件存储目录下的 files，以 /files/ 提供
        /// </summary>
        public static string SYS_FILE_UPLOAD
        {
            get
            {
                return Path.Combine(OfficeStorage.OfficeFilesPath, "files");
            }
        }
    }
}
