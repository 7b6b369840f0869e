namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// Request to send a notification. WorkflowId and ExtensionFlags default to zero, so an omitted
    /// value reads as zero rather than as missing.
    /// </summary>
    public class OfficeNotificationModel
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
        public string ToEmail { get; set; }

        /// <summary>
        /// 通知类型
        /// </summary>
        public string NotificationType { get; set; }

        /// <summary>
        /// 通知内容
        /// </summary>
        public string NotificationContent { get; set; }

        /// <summary>
        /// 通知URL
        /// </summary>
        public string NotificationUrl { get; set; }

        /// <summary>
        /// 相关工作流ID
        /// </summary>
        public long WorkflowId { get; set; } = 0;

        /// <summary>
        /// 扩展属性
        /// </summary>
        public int ExtensionFlags { get; set; } = 0;

    }
}
