namespace ExpressOA.Common
{
    /// <summary>
    /// 类型
    /// </summary>
    public class MyType
    {
        /// <summary>
        /// 记下写邮件的方式（会话 EmailForward：1 回复，2 新邮件，3 转发）
        /// </summary>
        public void EmailForward(int type)
        {
            MyHttpContext.Current?.Session.SetInt32("EmailForward", type);
        }
    }
}
