/*
 * Keeps small name/value pairs in HttpOnly cookies on the root path, through the shared
 * MyHttpContext. A value set here is only written to the response, so GetCookie in the same
 * request still reads the value the request arrived with.
 */
namespace ExpressOA.Common
{
    /// <summary>
    /// 以 Cookie 保存的客户端临时变量（当前请求读取，响应写入）
    /// </summary>
    public class MyVariableClientCore : IVariable
    {
        /// <summary>
        /// 写入变量，seconds 秒后失效
        /// </summary>
        public void SetCookie(string name, string value, int seconds)
        {
            MyHttpContext.Current.Response.Cookies.Append(name, value ?? "", new CookieOptions { Path = "/", HttpOnly = true, IsEssential = true, MaxAge = TimeSpan.FromSeconds(seconds) });
        }

        /// <summary>
        /// 读取变量；没有时为空
        /// </summary>
        public string GetCookie(string name)
        {
            return MyHttpContext.Current.Request.Cookies[name] ?? "";
        }

        /// <summary>
        /// 删除变量
        /// </summary>
        public void DelCookie(string name)
        {
            MyHttpContext.Current.Response.Cookies.Delete(name, new CookieOptions { Path = "/" });
        }
    }
}
