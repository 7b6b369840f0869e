namespace ExpressOA.Common
{
    /// <summary>
    /// 写入客户端临时变量的服务（与 MyVariableClientCore 使用同一 Cookie）
    /// </summary>
    public class MyVariableConfigService
    {
        /// <summary>
        /// 写入变量，seconds 秒后失效
        /// </summary>
        public void SetCookie(string name, string value, int seconds)
        {
            new MyVariableClientCore().SetCookie(name, value, seconds);
        }
    }
}
