/*
 * Returns the client address, preferring LoginManager.GetRealConnectIp when that service is
 * registered and returns non-null, and otherwise the connection's remote address; outside a
 * request the result is null.
 */
using Brasator.FlowCore;

namespace ExpressOA.Code.Misc
{
    /// <summary>
    /// 请求相关方法
    /// </summary>
    public static class WebUtility
    {
        /// <summary>
        /// 当前请求的来源地址
        /// </summary>
        public static string GetIP()
        {
            HttpContext httpContext = Context.HttpContext;
            return httpContext?.RequestServices.GetService<LoginManager>()?.GetRealConnectIp(httpContext)
                ?? httpContext?.Connection.RemoteIpAddress?.ToString();
        }
    }
}
