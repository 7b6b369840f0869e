using System.Collections.Generic;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// Request to send internal mail. The type holds both ToUserId and ToIds as separate strings.
    /// AttachmentDownloadURLs is not initialised and may be null.
    /// </summary>
    public class OfficeEmailModel
    {
        /// <summary>
        /// 当前登录用户
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 收件人账号
        /// </summary>
        public string ToUserId { get; set; }

        /// <summary>
        /// 收件邮件账号
        /// </summary>
        public string ToIds { get; set; }   

        /// <summary>
        /// 主题
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// 邮件内容
        /// </summary>
        public string EmailContent { get; set; }

        /// <summary>
        /// 附件下载地址
        /// </summary>
        public List<string> AttachmentDownloadURLs { get; set; }

    }
}
