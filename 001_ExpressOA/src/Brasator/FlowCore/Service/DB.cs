/*
 * Hands out the flow-design FlowContext and shares one instance per HTTP request.
 */
namespace Brasator.FlowCore.Service
{
    /// <summary>
    /// 数据库上下文
    /// </summary>
    public static class DB
    {
        /// <summary>
        /// 流程设计的 EF 上下文：同一请求内为同一个（请求结束时释放），请求之外每次新建
        /// </summary>
        public static FlowContext _FlowContext
        {
            get
            {
                HttpContext httpContext = new HttpContextAccessor().HttpContext;
                // Outside a request, each access creates a new context and nothing here disposes
                // it.
                if (httpContext == null)
                {
                    return new FlowContext();
                }
                // Items caches the context for the rest of the request, and RegisterForDispose
                // disposes it when the response ends.
                if (httpContext.Items["FlowContext"] is not FlowContext context)
                {
                    context = new FlowContext();
                    httpContext.Items["FlowContext"] = context;
                    httpContext.Response.RegisterForDispose(context);
                }
                return context;
            }
        }
    }
}
