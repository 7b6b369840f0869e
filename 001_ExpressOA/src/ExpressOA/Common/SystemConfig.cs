/*
 * Reads attachment settings from the AppSettings section of the shared configuration and falls
 * back to defaults when a key is missing, empty or invalid. Each getter reads its setting again on
 * every access.
 */
namespace ExpressOA.Common
{
    /// <summary>
    /// 附件设置（设置节 AppSettings：AttachMaxSize 单个附件 MB，AttachMaxCount 附件个数，
    /// AttachmentPath 附件目录，TempPath 上传临时目录，{guid} 为临时编号）
    /// </summary>
    public static class SystemConfig
    {
        private static string Setting(string key)
        {
            return global::FlowCore.DbConfig.Configuration?["AppSettings:" + key] ?? "";
        }

        /// <summary>
        /// 单个附件的最大容量（MB）
        /// </summary>
        public static int AttachMaxSize
        {
            get
            {
                // A value that is not a positive integer, such as "0" or "abc", yields the default
                // of 20 MB.
                return int.TryParse(Setting("AttachMaxSize"), out int size) && size > 0 ? size : 20;
            }
        }

        /// <summary>
        /// 附件的最大个数
        /// </summary>
        public static int AttachMaxCount
        {
            get
            {
                return int.TryParse(Setting("AttachMaxCount"), out int count) && count > 0 ? count : 10;
            }
        }

        /// <summary>
        /// 附件目录（缺省为当前目录下的 uploads）
        /// </summary>
        public static string AttachmentPath
        {
            get
            {
                string path = Setting("AttachmentPath");
                return Path.GetFullPath(string.IsNullOrEmpty(path) ? "uploads" : path).TrimEnd('/', '\\');
            }
        }

        /// <summary>
        /// 上传临时目录，{guid} 为临时编号
        /// </summary>
        public static string TempPath
        {
            get
            {
                string path = Setting("TempPath");
                // Without a setting, the temp path sits under AttachmentPath, e.g.
                // ".../uploads/temp/{guid}". With a setting, the {guid} placeholder is swapped for
                // a plain token around GetFullPath and put back afterwards, so the result still
                // holds the placeholder for callers to fill.
                return string.IsNullOrEmpty(path) ? AttachmentPath + "/temp/{guid}" : Path.GetFullPath(path.Replace("{guid}", "_guid_")).Replace("_guid_", "{guid}");
            }
        }
    }
}
