/*
 * Exposes GET webapi/v2/flow/fixedsteps/complete, which builds a FixedStepsSign for the given run
 * and user from the current HttpContext and returns its Result() unchanged as the response.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers;


[Route("webapi/v2/flow/fixedsteps/complete")]
[ApiController]
[EnableRateLimiting("webAPI")]
public class FlowFixedStepsCompleteController : ControllerBase
{
    /// <summary>
    /// 固定步骤流程签核
    /// </summary>
    /// <param name="workflowId"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    [HttpGet]
    public FlowRunActionResult Get(long workflowId, string userId)
    {
        var fixedStepsSign = new FixedStepsSign(HttpContext, workflowId, userId);

        var result = fixedStepsSign.Result();

        return result;
    }
}
