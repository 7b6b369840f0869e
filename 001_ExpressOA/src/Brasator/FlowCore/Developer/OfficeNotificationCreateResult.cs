namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// Result of creating a notification. It carries no attachment fields; ReturnCode "01" means
    /// success.
    /// </summary>
    public class OfficeNotificationCreateResult
    {
        /// <summary>
        /// 返回码，01成功
        /// </summary>
        public string ReturnCode { set; get; }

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
