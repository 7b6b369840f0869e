/*
 * Holds the archive settings bound from configuration. It normalizes the PDF archive directory so
 * that it always ends in a separator and falls back to a folder under the office storage root.
 */
using Brasator.FlowCore.Office;

namespace ExpressOA
{
    /// <summary>
    /// 归档设置（appsettings.json 的 BsafOption 节）
    /// </summary>
    public class BsafOption
    {
        /// <summary>
        /// Stores the configured value raw; all defaulting and normalizing happen on read.
        /// </summary>
        private string _userPdfPath;

        /// <summary>
        /// 归档 PDF 的目录（以目录分隔符结尾）；未设置时为存储目录（Storage:OfficeFilesPath）下的 flow_archives
        /// </summary>
        public string UserPdfPath
        {
            // Computed on every read, so it follows the current OfficeStorage.OfficeFilesPath.
            get
            {
                // Null, empty or whitespace-only settings fall back to OfficeFilesPath combined
                // with flow_archives.
                string path = string.IsNullOrWhiteSpace(_userPdfPath) ? Path.Combine(OfficeStorage.OfficeFilesPath, "flow_archives") : _userPdfPath;
                // "/data/pdf" becomes "/data/pdf/", and a path that already ends in the separator
                // is kept as is.
                return path.EndsWith(Path.DirectorySeparatorChar) ? path : path + Path.DirectorySeparatorChar;
            }
            set
            {
                // No trimming or checks here; a whitespace-only value still falls back to the
                // default on read.
                _userPdfPath = value;
            }
        }
    }
}
