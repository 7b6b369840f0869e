/*
 * Returns a user's to-do list on the v1 route, which authorizes with an apiKey argument through
 * FlowApi.AuthorizeV1.
 */
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using System.Security.Cryptography;

namespace Brasator.FlowCore.Controllers
{
    [Route("webapi/v1/flow/todo")]
    [ApiController]
    public class FlowToDoV1Controller : ControllerBase
    {
        [HttpGet]
        public FlowToDoResultV1 Get(string apiKey, string userId, string culture)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            // userId is passed by ref, so the list is read for the id AuthorizeV1 leaves, which
            // may differ from the query value.
            bool isAuthorized = FlowApi.AuthorizeV1(HttpContext, apiKey, ref userId, out string error);
            return new FlowToDoResultV1 { ReturnCode = isAuthorized ? FlowApi.Success : FlowApi.Failure, FlowToDoList = isAuthorized ? FlowApi.ToDoList(userId, culture) : null,
                ErrorMessage = error, TotalMilliseconds = FlowApi.Milliseconds(watch) };
        }
    }
}
