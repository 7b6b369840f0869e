/*
 * Replaces the framework's handling of authorization results. A challenged request gets a JSON
 * body with StatusCode 403, a message and a timestamp, while the HTTP status stays 200. Every
 * other result, such as success or forbidden, goes to the framework's default handler, which runs
 * the endpoint or writes its usual status.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;

namespace Belsalia.FlowCore
{
    public class AppAuthorizeMiddleware : IAuthorizationMiddlewareResultHandler
    {
        private readonly AuthorizationMiddlewareResultHandler defaultHandler = new AuthorizationMiddlewareResultHandler();
        public async Task HandleAsync(RequestDelegate requestDelegate
            , HttpContext httpContext
            , AuthorizationPolicy authorizationPolicy
            , PolicyAuthorizationResult policyAuthorizationResult)
        {
            if (policyAuthorizationResult.Challenged)
            {
                //未授权自定义返回的内容
                httpContext.Response.StatusCode = StatusCodes.Status200OK;
                Response403 response = new Response403
                {
                    StatusCode = 403,
                    Message = "Access forbidden",
                    Timestamp = TimeHelper.GetTimeStamp(true, true, true)
                };

                await httpContext.Response.WriteAsJsonAsync(response);

                // Returning without calling requestDelegate stops the pipeline here, so the
                // endpoint never runs for a challenged request.
                return;
            }
            else { await defaultHandler.HandleAsync(requestDelegate, httpContext, authorizationPolicy, policyAuthorizationResult); }
        }
    }
}
