/*
 * Returns a workflow user's to-do list once FlowApi.Authorize accepts the request for that user.
 * When it refuses, the list is null and the code is Failure.
 */
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using System.Security.Cryptography;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;

namespace Brasator.FlowCore.Controllers
{
    [EnableRateLimiting("webAPI")]
    [ApiController]
    [Route("webapi/v2/flow/todo")]

    public class FlowToDoController : ControllerBase
    {
        [HttpGet]
        public FlowToDoResult Get(string userId, string culture)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            // ErrorMessage carries whatever Authorize set, on success as well.
            bool isAuthorized = FlowApi.Authorize(HttpContext, userId, out string error);
            return new FlowToDoResult { ReturnCode = isAuthorized ? FlowApi.Success : FlowApi.Failure, FlowToDoList = isAuthorized ? FlowApi.ToDoList(userId, culture) : null,
                ErrorMessage = error, TotalMilliseconds = FlowApi.Milliseconds(watch) };
        }
    }
}
