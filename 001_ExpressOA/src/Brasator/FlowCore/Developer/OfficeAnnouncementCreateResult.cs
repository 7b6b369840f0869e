namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// Result of creating an announcement. ReturnCode "01" means success; TotalMilliseconds is held
    /// as a string, so callers must parse it before doing arithmetic.
    /// </summary>
    public class OfficeAnnouncementCreateResult
    {
        /// <summary>
        /// 返回码，01成功
        /// </summary>
        public string ReturnCode { set; get; }

        /// <summary>
        /// 附件编号
        /// </summary>
        public string AttachmentId { set; get; }

        /// <summary>
        /// 附件下载错误
        /// </summary>
        public string DownloadError { set; get; }

        /// <summary>
        ///  错误消息
        /// </summary>
        public string ErrorMessage { set; get; }

        /// <summary>
        /// 处理总毫秒数
        /// </summary>
        public string TotalMilliseconds { set; get; }

    }
}
