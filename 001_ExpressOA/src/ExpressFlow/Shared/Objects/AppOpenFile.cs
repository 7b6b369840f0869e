namespace ExpressFlow.Shared.Objects
{
    /// <summary>
    /// 保存的上传文件
    /// </summary>
    public class AppOpenFile
    {
        /// <summary>
        /// 文件的记录
        /// </summary>
        public AppFormFile FormFile { get; set; }
    }

    /// <summary>
    /// 表单控件上传的一个文件（org_attachment 一行）
    /// </summary>
    public class AppFormFile
    {
        /// <summary>
        /// 文件编号
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 显示的文件名
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 存储中的文件名（对象键）
        /// </summary>
        public string UniqueFileName { get; set; }

        /// <summary>
        /// 下载地址
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// 文件内容的 SHA-256（十六进制）
        /// </summary>
        public string SHAHash { get; set; }

        /// <summary>
        /// 文件内容的 SM3（十六进制）
        /// </summary>
        public string SM3Hash { get; set; }
    }
}
