/*
 * Acts as the ASP.NET Core authorization result handler and hands every outcome unchanged to the
 * framework's default handler, so requests are challenged, forbidden or passed on as usual.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Brasator.FlowCore
{
    public class AppAuthorizeMiddleware: IAuthorizationMiddlewareResultHandler
    {
        /// <summary>
        /// Created once per instance and reused for every request.
        /// </summary>
        private readonly AuthorizationMiddlewareResultHandler defaultHandler = new();
        public async Task HandleAsync(RequestDelegate requestDelegate, HttpContext httpContext, AuthorizationPolicy authorizationPolicy, PolicyAuthorizationResult policyAuthorizationResult)
        {
            
            await defaultHandler.HandleAsync(requestDelegate, httpContext, authorizationPolicy, policyAuthorizationResult);
        }
    }
}
