/*
 * Returns the basic data of one workflow run. FlowApi.View handles the request, and its callback
 * hands the result to FlowApi.FillRun.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流RunBasicData数据
	/// 
    /// https://localhost:50001/webapi/v2/flow/query/run?workflowId=84794&userId=<userId>
	/// </summary>
    [Route("webapi/v2/flow/query/run")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryRunController : ControllerBase {

		/// <summary>
		/// 获取工作流RunBasicData数据
		/// </summary>
		/// <param name="workflowId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryRunResult Get(long workflowId, string userId) {

			// IsExist and IsHaveViewOrPrintPermissions start true, and nothing in this method sets
			// them false. FillRun uses workflowId and userId, not the run row passed to the
			// callback.
			FlowQueryRunResult result = new FlowQueryRunResult { IsExist = true, IsHaveViewOrPrintPermissions = true };
			return FlowApi.View(HttpContext, workflowId, userId, result, run => FlowApi.FillRun(result, workflowId, userId));
		}

	}
}
