/*
 * Exposes GET webapi/v2/flow/fixedsteps/forward, which passes the run id, acting user, target
 * node, host user, comma-separated target users, the isFirstGetDoIt flag and the culture, together
 * with HttpContext, to FixedStepsForward and returns its Result().
 */
using ExpressOA.Base;
using ExpressOA.Pages.flow.list;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers;


[Route("webapi/v2/flow/fixedsteps/forward")]
[ApiController]
[EnableRateLimiting("webAPI")]
public class FlowFixedStepsForwardController : ControllerBase
{
    /// <summary>
    /// Localizer supplied by dependency injection for the fixup_forwardModel resource type and kept
    /// for the controller's lifetime.
    /// </summary>
    private readonly IStringLocalizer<fixup_forwardModel> _stringLocalizer;

    public FlowFixedStepsForwardController(IStringLocalizer<fixup_forwardModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// 转交操作
    /// </summary>
    /// 
    /// <param name="workflowId"></param>
    /// 流程实例ID
    /// <param name="userId"></param>
    /// 本来userId是需要传执行人的工号，但是因为转交操作需要处理的也是代办任务，所以还是要传执行人ID,仍然使用UserID
    /// <param name="hostUserId"></param>
    /// 委托人工号
    /// <param name="toUserIds"></param>
    /// 转交对象多选，用,隔开
    /// <param name="prcsTo"></param>
    /// 目标节点ID
    [HttpGet]
    public FlowRunActionResult Get(long workflowId, string userId, int prcsTo, string hostUserId, string toUserIds, bool isFirstGetDoIt, string culture)
    {
        return new FixedStepsForward(HttpContext, workflowId, userId, prcsTo, hostUserId, toUserIds, isFirstGetDoIt, culture).Result();
    }
}
