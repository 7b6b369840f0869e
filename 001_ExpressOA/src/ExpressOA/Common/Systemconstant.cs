namespace ExpressOA.Common
{
    /// <summary>
    /// 上传文件的位置
    /// </summary>
    public static class Systemconstant
    {
        /// <summary>
        /// 上传目录（附件目录 SystemConfig.AttachmentPath）
        /// </summary>
        public static string VirtualUploads
        {
            get
            {
                return SystemConfig.AttachmentPath;
            }
        }

        /// <summary>
        /// 上传目录的网址前缀
        /// </summary>
        public const string VirtualUploads2 = "/uploads";
    }
}
