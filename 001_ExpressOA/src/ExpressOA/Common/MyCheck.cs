/*
 * Compares an email user's used storage against the email_capacity limit in MB; the user number
 * comes from a signature decrypted with the EmailData key.
 */
using Brasator.FlowCore.Office;

namespace ExpressOA.Common
{
    /// <summary>
    /// 检查
    /// </summary>
    public class MyCheck
    {
        /// <summary>
        /// 邮箱容量检查（用户的 email_capacity，单位 MB，0 为不限）：未超出返回 null，否则返回提示
        /// </summary>
        public string Storage(string userIdSignature)
        {
            long userId = MyCookie.DecryptNumber(userIdSignature, new EmailData().Crystal);
            long capacity = new EmailService().GetCapacity(userId);
            if (capacity <= 0)
                return null;
            long used = new EmailService().GetUsedStorage(userId);
            // For example, a capacity of 100 allows anything below 104857600 bytes; reaching that
            // exactly already returns the message.
            return used < capacity * 1024 * 1024 ? null : "邮箱容量已满：" + new MyUpload().FormatSize(used) + " / " + capacity + " MB";
        }
    }
}
