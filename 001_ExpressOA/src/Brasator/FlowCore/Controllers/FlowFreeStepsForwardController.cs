/*
 * Exposes GET webapi/v2/flow/freesteps/forward, which passes the run id, the acting user and the
 * target user, together with HttpContext, to FreeStepsForward and returns its Result() directly.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers;

[Route("webapi/v2/flow/freesteps/forward")]
[ApiController]
[EnableRateLimiting("webAPI")]
public class FlowFreeStepsForwardController : ControllerBase
{
    /// <summary>
    /// 自由流程【转审他人签核】，用在流程签核操作中，先执行转审，再执行签核操作方能将任务转交到转审用户那边
    /// </summary>
    /// <param name="workflowId"></param>
    /// <param name="userId"></param>
    /// <param name="toUserId"></param>
    /// <returns></returns>
    [HttpGet]
    public FlowRunActionResult Get(long workflowId, string userId, string toUserId)
    {
        var fixedStepsForward = new FreeStepsForward(HttpContext, workflowId, userId, toUserId);

        var result = fixedStepsForward.Result();

        return result;
    }
}
