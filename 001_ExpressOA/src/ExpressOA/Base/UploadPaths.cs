/*
 * Builds the temporary upload directory path from the office storage temp path, ending in a
 * directory separator.
 */
using Brasator.FlowCore.Office;

namespace ExpressOA.Base
{
    /// <summary>
    /// 上传路径
    /// </summary>
    public static class UploadPaths
    {
        /// <summary>
        /// 临时上传目录（以目录分隔符结尾，后接临时编号）
        /// </summary>
        public static string GetTempFilePath()
        {
            // The separator is appended so that callers can add a temporary id straight after it,
            // without adding one themselves.
            return OfficeStorage.GetTempPath("") + Path.DirectorySeparatorChar;
        }
    }
}
