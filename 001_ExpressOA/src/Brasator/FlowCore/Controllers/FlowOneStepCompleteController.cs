/*
 * Completes the caller's current step of a workflow through FlowApi.RunAction, whose callback
 * receives the run info whose PrcsId is used below.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

	/// <summary>
    /// 提交一步通过
	/// 
    /// 测试：
    /// https://localhost:50001/webapi/v2/flow/onestep/complete?workflowId=1445232&userId=<userId>
	/// </summary>
    [Route("webapi/v2/flow/onestep/complete")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowOneStepCompleteController : ControllerBase {

		/// <summary>
		/// 提交一步通过
		/// </summary>
		/// <param name="workflowId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowRunActionResult Get(long workflowId, string userId) {

			return FlowApi.RunAction(HttpContext, workflowId, userId, info =>
			{
				WorkflowCore.RunProcessOneStepComplete(workflowId, info.PrcsId, userId.Trim());
				// After the step is completed, the user's current work on the run is looked up
				// again. No rows gives an empty string and any remaining row gives the host
				// message, and that string is what the callback hands back to RunAction.
				return WorkflowCore.GetCurrentWorkByRunId(userId.Trim(), workflowId).Rows.Count == 0 ? "" : "Only the host can complete the step.";
			});
		}

	}
}
