/*
 * Resolves the client address of a request through the LoginManager registered in the request's
 * services.
 */
using Brasator.FlowCore;

namespace ExpressOA
{
    /// <summary>
    /// 请求的信息
    /// </summary>
    public static class AppHttpContextExtensions
    {
        /// <summary>
        /// 请求的来源地址（经 LoginManager.GetRealConnectIp：X-Forwarded-For 的第一个，没有时为连接的地址）
        /// </summary>
        public static string GetRequestIPv4(this HttpContext httpContext)
        {
            // GetRequiredService throws when no LoginManager is registered.
            return httpContext.RequestServices.GetRequiredService<LoginManager>().GetRealConnectIp(httpContext);
        }
    }
}
