/*
 * Exposes GET webapi/v2/flow/list, which fills a FlowListRequest with HttpContext, the user id and
 * the paging values, calls Url() on it, and then returns its Result().
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers;

[Route("webapi/v2/flow/list")]
[ApiController]
[EnableRateLimiting("webAPI")]
public class FlowListController : ControllerBase
{
    /// <summary>
    /// 返回企业启用的流程列表
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    public FlowListResult Get(string userId, long pageSize, long pageIndex)
    {
        var flowList = new FlowListRequest
        {
            HttpContext = HttpContext,
            UserId = userId,
            PageSize = pageSize,
            PageIndex = pageIndex
        };
        var url = flowList.Url();

        var result = flowList.Result();

        return result;
    }
}
