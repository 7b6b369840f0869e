/*
 * Exposes GET webapi/v2/flow/freesteps/complete, which builds a FreeStepsSign for the given run
 * and user from the current HttpContext and returns its Result() as the response.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers;

[Route("webapi/v2/flow/freesteps/complete")]
[ApiController]
[EnableRateLimiting("webAPI")]
public class FlowFreeStepsCompleteController : ControllerBase
{
    /// <summary>
    /// 自由流程【流程签核】，由用户确认转交操作，需要将自由步骤在转交操作页面进行选中后，方可以转交到审批人那边
    /// </summary>
    /// <param name="workflowId"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    [HttpGet]
    public FlowRunActionResult Get(long workflowId, string userId)
    {
        var fixedStepsSign = new FreeStepsSign(HttpContext, workflowId, userId);

        var result = fixedStepsSign.Result();

        return result;
    }
}
