/*
 * Exposes GET webapi/v2/flow/fixedsteps/entrust, which passes the run id, the acting user and the
 * target user, together with HttpContext, to FixedStepsEntrust and returns its Result() unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers;

[Route("webapi/v2/flow/fixedsteps/entrust")]
[ApiController]
[EnableRateLimiting("webAPI")]
public class FlowFixedStepsEntrustController : ControllerBase
{
    /// <summary>
    /// 固定步骤流程【委托他人签核】
    /// </summary>
    /// <param name="workflowId"></param>
    /// <param name="userId"></param>
    /// <param name="toUserId"></param>
    /// <returns></returns>
    [HttpGet]
    public FlowRunActionResult Get(long workflowId, string userId, string toUserId)
    {
        var fixedStepsEntrust = new FixedStepsEntrust(HttpContext, workflowId, userId, toUserId);

        var result = fixedStepsEntrust.Result();

        return result;
    }
}
