/*
 * Tells whether userId plus the configured mail domain is already taken as an EMAIL in the USER
 * table, as a string code.
 */
namespace ExpressOA.Code
{
    /// <summary>
    /// 邮件服务（设置 MailService:Domain 为邮箱域名；未设置表示没有配置邮件服务器）
    /// </summary>
    public class MailService
    {
        /// <summary>
        /// 检查用户邮箱：-1 邮件服务器未配置，2 邮箱已经存在，0 可以使用
        /// </summary>
        public string MailboxCheck(string userId)
        {
            string strDomain = Context.Configuration?["MailService:Domain"];
            if (string.IsNullOrEmpty(strDomain))
                return "-1";
            return Context.DBData.Counting("USER_ID", "USER", "EMAIL=" + Context.DBData.QMR(userId + "@" + strDomain)) > 0 ? "2" : "0";
        }
    }
}
