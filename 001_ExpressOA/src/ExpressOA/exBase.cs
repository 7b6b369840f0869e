/*
 * Lets static code reach dependency-injection services: a provider set at startup takes
 * precedence, then the current request's RequestServices, and the result is null when neither
 * exists.
 */
using ExpressOA.Code;

namespace ExpressOA
{
    /// <summary>
    /// 旧版静态代码取服务：启动时设定的根服务容器，未设定时为当前请求的服务
    /// </summary>
    public static class exBase
    {
        private static IServiceProvider _serviceProvider;

        public static IServiceProvider? serviceProvider
        {
            get => _serviceProvider ?? Context.HttpContext?.RequestServices;
            set => _serviceProvider = value;
        }
    }
}
